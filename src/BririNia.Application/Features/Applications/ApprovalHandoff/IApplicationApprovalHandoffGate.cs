/*
 * Creates or links the approval of an application. The gate gets the command, the acting employee
 * and a callback that creates the approval and returns its id as a Result. Its result names the
 * approval and says whether it was created.
 */
using BririNia.Application.Common.Results;

namespace BririNia.Application.Features.Applications.ApprovalHandoff;

public interface IApplicationApprovalHandoffGate
{
    Task<Result<ApplicationApprovalHandoffResult>> ExecuteCreateOrLinkAsync(
        CreateApprovalFromApplicationCommand command,
        int actorEmployeeId,
        Func<CancellationToken, Task<Result<int>>> createApprovalAsync,
        CancellationToken cancellationToken = default);
}

public sealed record ApplicationApprovalHandoffResult(
    Guid ApplicationSubmissionId,
    int ApprovalId,
    string ResultIdentity,
    bool Created);
