using BririNia.Domain.Model;

namespace BririNia.Persistence.Model.Entities;

/// <summary>
/// A piece of feedback left on a ProductApproval's Revisions Portfolio page.
/// Each entry is stored individually.
/// </summary>
public class ProductApprovalRevisionPortfolioMessage
{
    public int Id { get; set; }

    public int ProductApprovalId { get; set; }
    public ProductApproval? ProductApproval { get; set; }

    /// <summary>
    /// Null for external (portal) authors, who are not employees.
    /// </summary>
    public int? AuthorEmployeeId { get; set; }
    public Employee? AuthorEmployee { get; set; }

    public required string AuthorName { get; set; }

    // Stored for external (portal) authors, who are not employees.
    public string? AuthorEmail { get; set; }

    public required string Text { get; set; }

    public DateTime CreatedAt { get; set; } = TimeProvider.System.GetUtcNow().UtcDateTime;
}
