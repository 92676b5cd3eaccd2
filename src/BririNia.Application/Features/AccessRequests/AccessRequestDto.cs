/*
 * Shapes access requests for reading. One request carries its kind and status, the requester's
 * details, nullable decision fields and the company links of its target person. The list result
 * pairs the items with a separate Total.
 */
using BririNia.Domain.Utility;

namespace BririNia.Application.Features.AccessRequests;

public sealed class AccessRequestDto
{
    public Guid Id { get; set; }
    public AccessRequestKind Kind { get; set; }
    public AccessRequestStatus Status { get; set; }
    public DateTime SubmittedAt { get; set; }
    public int CompanyId { get; set; }
    public int? TargetPersonId { get; set; }
    /// <summary>
    /// The requested name and e-mail start as empty strings, so they are not null on a new object.
    /// </summary>
    public string RequestedName { get; set; } = string.Empty;
    public string RequestedEmail { get; set; } = string.Empty;
    public string? RequestedPhone { get; set; }
    public string? RequestedTitle { get; set; }
    public DateTime? DecidedAt { get; set; }
    public int? DecidedByEmployeeId { get; set; }
    public string? DecisionNote { get; set; }
    public IReadOnlyList<AccessRequestCompanyLinkDto> TargetPersonCompanies { get; set; } = [];
}

/// <summary>
/// CompanyName is nullable, so a link can carry only the company id.
/// </summary>
public sealed record AccessRequestCompanyLinkDto(int CompanyId, string? CompanyName);

public sealed class AccessRequestListResultDto
{
    public IReadOnlyList<AccessRequestDto> Items { get; set; } = [];
    public int Total { get; set; }
}
