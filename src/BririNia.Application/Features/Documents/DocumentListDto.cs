/*
 * One document of an approval: file name, type, date and language; only the date is not nullable.
 */
namespace BririNia.Application.Features.Documents;

public class DocumentListDto
{
    public int Id { get; set; }
    public string? FileName { get; set; }
    public string? FileType { get; set; }
    public DateTime FileDate { get; set; }
    public string? Language { get; set; }
}
