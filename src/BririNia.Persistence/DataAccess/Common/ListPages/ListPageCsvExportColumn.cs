namespace BririNia.Persistence.DataAccess.Common.ListPages;

// A column of a list page's CSV export: the grid's field name, the header and the cell value of a row.
public sealed record ListPageCsvExportColumn<T>(string Field, string Header, Func<T, string?> Value);
