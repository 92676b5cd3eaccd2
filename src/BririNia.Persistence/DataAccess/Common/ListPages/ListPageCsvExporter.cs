/*
 * Turns rows into CSV bytes. A header line comes from the column headers, then one line is written
 * per row from each column's Value, in the order the columns are given. Cells are quoted only when
 * needed, and each line ends in CRLF.
 */
using System.Text;

namespace BririNia.Persistence.DataAccess.Common.ListPages;

// Semicolon-separated UTF-8 with a byte order mark, as Excel opens it in Norwegian settings.
public static class ListPageCsvExporter
{
    private const char Separator = ';';

    public static byte[] BuildCsv<T>(IEnumerable<T> rows, IReadOnlyCollection<ListPageCsvExportColumn<T>> columns)
    {
        var csv = new StringBuilder();
        AppendLine(csv, columns.Select(column => column.Header));
        foreach (var row in rows)
        {
            AppendLine(csv, columns.Select(column => column.Value(row)));
        }

        // GetPreamble supplies the three byte order mark bytes, which GetBytes alone does not
        // write.
        return Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes(csv.ToString())).ToArray();
    }

    private static void AppendLine(StringBuilder csv, IEnumerable<string?> cells)
    {
        csv.AppendJoin(Separator, cells.Select(Escape)).Append("\r\n");
    }

    private static string Escape(string? cell)
    {
        if (string.IsNullOrEmpty(cell))
        {
            return string.Empty;
        }

        // A cell containing the separator, a quote or a line break is wrapped in quotes, with any
        // inner quotes doubled. For example, a"b;c becomes "a""b;c". Null and empty cells are
        // written as empty.
        return cell.IndexOfAny([Separator, '"', '\r', '\n']) >= 0
            ? $"\"{cell.Replace("\"", "\"\"", StringComparison.Ordinal)}\""
            : cell;
    }
}
