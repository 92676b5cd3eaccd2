/*
 * A language row for documents with a name, suffix and code. Publish starts as false.
 */
namespace BririNia.Persistence.Model.Entities;

public class DocumentLanguage
{
    public int Id { get; set; }
    public string? Name { get; set; }
    public string? Suffix { get; set; }
    public string? Code { get; set; }

    public bool Publish { get; set; } = false;
}
