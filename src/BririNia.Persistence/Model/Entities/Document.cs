/*
 * Stores a file either inline as bytes or by a storage key, together with its language.
 * ApprovalDocument adds an optional publish flag and an optional link to a product approval.
 */
using BririNia.Domain.Model;

namespace BririNia.Persistence.Model.Entities;

public class Document
{
    public int Id { get; set; }
    public string? FileName { get; set; }
    public string? Description { get; set; }

    public byte[]? FileData { get; set; }

    public string? FileType { get; set; }

    public string? StorageKey { get; set; }

    /// <summary>
    /// Computed rather than stored. It is true for any non-empty StorageKey, even when FileData is
    /// also set.
    /// </summary>
    public bool IsStoredExternally => !string.IsNullOrEmpty(StorageKey);

    public DateTime FileDate { get; set; }
    public DocumentLanguage Language { get; set; }
    public int LanguageId { get; set; }
}

public class ApprovalDocument : Document
{
    public bool? Publish { get; set; }
    public ProductApproval? Approval { get; set; }
    public int? ApprovalId { get; set; }
}
