namespace BririNia.Application.Features.AccessRequests;

public interface IAccessRequestRepository
{
    Task<AccessRequestDecision?> ApproveAsync(
        Guid id,
        int decidedByEmployeeId,
        DateTime decidedAt,
        string? decisionNote,
        CancellationToken cancellationToken = default);

    Task<AccessRequestDto?> RejectAsync(
        Guid id,
        int decidedByEmployeeId,
        DateTime decidedAt,
        string? decisionNote,
        CancellationToken cancellationToken = default);
}

// The decided request, and the e-mail address to send a new login to when the approval gave one.
public sealed record AccessRequestDecision(AccessRequestDto Request, string? ProvisioningEmail);
