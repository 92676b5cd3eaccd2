/*
 * Access request: kind, status, submission time, company, optional target person, requested
 * contact details, and nullable decision time, deciding employee and note.
 */
using BririNia.Domain.Utility;

namespace BririNia.Domain.Model;

public class AccessRequest
{
    /// <summary>
    /// Guid key, unlike the integer ids used for company and employees.
    /// </summary>
    public Guid Id { get; set; }

    public AccessRequestKind Kind { get; set; }
    public AccessRequestStatus Status { get; set; }

    public DateTime SubmittedAt { get; set; }

    public int CompanyId { get; set; }
    public int? TargetPersonId { get; set; }

    public string RequestedName { get; set; }
    public string RequestedEmail { get; set; }
    public string? RequestedPhone { get; set; }
    public string? RequestedTitle { get; set; }

    public DateTime? DecidedAt { get; set; }
    public int? DecidedByEmployeeId { get; set; }
    public string? DecisionNote { get; set; }
}
