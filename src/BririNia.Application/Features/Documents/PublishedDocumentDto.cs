/*
 * A mutable transfer shape for a published document: id, file name and type, date, and an optional
 * language. Its strings default to empty.
 */
namespace BririNia.Application.Features.Documents;

public class PublishedDocumentDto
{
    public int Id { get; set; }
    public string FileName { get; set; } = string.Empty;
    public string FileType { get; set; } = string.Empty;
    public DateTime FileDate { get; set; }
    public string? Language { get; set; }
}
