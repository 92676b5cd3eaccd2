/*
 * Hands a reviewed application submission over to a new approval case inside one unit-of-work
 * transaction, and answers a repeated operation ID from a stored receipt. The public entry hashes
 * the command into a fingerprint, then runs the locked body through the unit of work. The body
 * row-locks the submission, and replays an existing receipt if there is one. Otherwise it checks
 * versions, stage and that the draft matches the reviewed data, calls the caller's creation
 * delegate, completes open tasks, and adds a handoff event and a receipt. Rule failures travel as
 * a private exception and come back out as a failed result.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using BririNia.Application.Common.Results;
using BririNia.Application.Common.Transactions;
using BririNia.Application.Features.Applications.ApprovalHandoff;
using BririNia.Persistence.DataAccess.Common;
using BririNia.Persistence.Model;
using BririNia.Domain.Model;
using BririNia.Domain.Utility;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.DataAccess.Features.Applications.ApprovalHandoff;

public sealed class ApplicationApprovalHandoffGate : IApplicationApprovalHandoffGate
{
    private CertContext context;
    private IUnitOfWork unitOfWork;
    private TimeProvider timeProvider;
    public ApplicationApprovalHandoffGate(
        CertContext context,
        IUnitOfWork unitOfWork,
        TimeProvider? timeProvider = null)
    {
        this.context = context;
        this.unitOfWork = unitOfWork;
        // Without an injected provider the system clock is used; passing one gives fixed
        // timestamps for tasks, events and receipts.
        this.timeProvider = timeProvider ?? TimeProvider.System;
    }

    public async Task<Result<ApplicationApprovalHandoffResult>> ExecuteCreateOrLinkAsync(CreateApprovalFromApplicationCommand command, int actorEmployeeId,
        Func<CancellationToken, Task<Result<int>>> createApprovalAsync, CancellationToken cancellationToken = default)
    {
        // The fingerprint is taken before the transaction. It leaves out OperationId, so reusing
        // one operation ID with a changed payload gives a different hash.
        var fingerprint = Fingerprint(command);
        try
        {
            // Any HandoffFailureException thrown in the locked body escapes the transaction
            // delegate and is caught below.
            return Result.Success(await unitOfWork.ExecuteInTransactionAsync( async token =>
                await ExecuteLockedAsync(command, actorEmployeeId, fingerprint, createApprovalAsync, token), cancellationToken));
        }
        catch (HandoffFailureException failure)
        {
            // Only handoff failures become a failed result; other exceptions, such as database
            // errors or those from the delegate, reach the caller unchanged.
            return new Result<ApplicationApprovalHandoffResult>.Failed(failure.Failure);
        }
    }

    private async Task<ApplicationApprovalHandoffResult> ExecuteLockedAsync(CreateApprovalFromApplicationCommand command, int actorEmployeeId,
        string fingerprint, Func<CancellationToken, Task<Result<int>>> createApprovalAsync, CancellationToken cancellationToken)
    {
        // The SQL Server UPDLOCK and ROWLOCK hints keep an update lock on this submission row for
        // the transaction, so concurrent handoffs of one submission run one after another. The
        // workflow tasks and events are loaded because they are changed further down.
        var submission = await context.ApplicationSubmissions
            .FromSqlInterpolated($"SELECT * FROM ApplicationSubmissions WITH (UPDLOCK, ROWLOCK) WHERE Id = {command.ApplicationSubmissionId}")
            .Include(value => value.InternalWorkflow)
            .ThenInclude(value => value!.CurrentRecommendation)
            .Include(value => value.InternalWorkflow)
            .ThenInclude(value => value!.Tasks)
            .Include(value => value.InternalWorkflow)
            .ThenInclude(value => value!.Events)
            .Include(value => value.InternalWorkflow)
            .ThenInclude(value => value!.FollowUps)
            .Include(value => value.ProjectLeaderAssignments)
            .ThenInclude(value => value.AssessmentSubmissions)
            .SingleOrDefaultAsync(cancellationToken);
        if (submission is null) throw NotFound("The application was not found.");

        // The receipt is read only after the lock is held, so a second caller sees a receipt the
        // first one committed.
        var receipt = await context.ApplicationWorkflowCommandReceipts.SingleOrDefaultAsync(value =>
            value.ApplicationSubmissionId == command.ApplicationSubmissionId
            && value.CommandType == "CreateApprovalCase"
            && value.OperationId == command.OperationId, cancellationToken);
        if (receipt is not null)
        {
            // The same operation ID with a different fingerprint is a conflict, not a replay.
            if (!string.Equals(receipt.RequestFingerprint, fingerprint, StringComparison.Ordinal))
                throw Conflict("The operation ID was already used with a different request.");
            if (!int.TryParse(receipt.ResultIdentity, out var approvalId))
                throw Conflict("The committed handoff receipt has an invalid result.");
            // False marks a replay; no new case was created.
            return new ApplicationApprovalHandoffResult(command.ApplicationSubmissionId,
                approvalId, receipt.ResultIdentity, false);
        }
        // State checks come after the receipt lookup, so a committed operation repeated later is
        // answered from its receipt instead of failing these checks.
        if (submission.WorkflowVersion != command.ExpectedWorkflowVersion)
            throw Conflict("The application workflow changed. Refresh and review the application again.");
        if (submission.ProcessedApprovalId is not null || submission.Status is ApplicationStatus.Accepted or ApplicationStatus.Rejected || submission.ArchivedAt is not null)
            throw Validation("The application is already handled and cannot create another approval case.");

        var workflow = submission.InternalWorkflow;
        var recommendation = workflow?.CurrentRecommendation;
        if (workflow is null || recommendation is null || workflow.Stage != ApplicationInternalWorkflowStage.ReadyForApprovalCase)
            throw Validation("The application is not ready for approval case creation.");
        try
        {
            workflow.ValidateHandoff(command.ExpectedRecommendationId, command.ExpectedEvidenceVersion, command.ConditionsAcknowledged);
        }
        catch (ApplicationWorkflowException exception)
        {
            // Workflow rule violations from ValidateHandoff are reported as conflicts, keeping
            // their message.
            throw Conflict(exception.Message);
        }

        var draft = command.ProductApproval;
        // The draft must be in an under-work status with no issued, valid-to or expiry date.
        if (!ApprovalStatusQueryRules.UnderWorkStatusIds.Contains(draft.ApprovalStatusId)
            || draft.IssuedDate is not null || draft.ValidToDate is not null
            || draft.CertificateExpirationDate is not null)
            throw Validation("Source handoff creates an unissued case under work; issuance remains a separate approval process.");
        // Reviewed values take priority and fall back to the submission's own. The recommendation
        // must also match the workflow's reviewed data version, although the message names only
        // the type.
        if (draft.ApprovalTypeId != (workflow.ReviewedApprovalTypeId ?? submission.ApprovalTypeId)
            || recommendation.ReviewedDataVersion != workflow.ReviewedDataVersion)
            throw Validation("The approval type must match the application.");
        var companyId = workflow.ReviewedCompanyId ?? submission.CompanyId;
        // When no company is known, the holder is not checked.
        if (companyId is not null && draft.HolderId != companyId)
            throw Validation("The approval holder must match the application company.");
        // A null column counts as an empty list. Set comparison ignores order and duplicates, so a
        // stored [3,5,5] matches draft groups 5 and 3.
        var reviewedGroups = (JsonSerializer.Deserialize<int[]>(workflow.ReviewedProductGroupIds ?? "[]") ?? [])
            .ToHashSet();
        if (!reviewedGroups.SetEquals(draft.ProductGroups?.Select(value => value.ProductGroupId) ?? []))
            throw Validation("The approval product groups must match the reviewed application.");

        // The creation delegate runs inside the same transaction with the same token; its failure
        // is rethrown as a handoff failure.
        var creation = await createApprovalAsync(cancellationToken);
        if (creation is Result<int>.Failed createFailed) throw new HandoffFailureException(createFailed.Failure);
        var createdId = creation.Value;
        var now = timeProvider.GetUtcNow().UtcDateTime;
        // Only Open and Snoozed tasks are closed; each changed task gets its version raised by
        // one.
        foreach (var task in workflow.Tasks.Where(value => value.State is ApplicationWorkflowTaskState.Open or ApplicationWorkflowTaskState.Snoozed))
        {
            task.State = ApplicationWorkflowTaskState.Completed;
            task.CompletedAt = now;
            task.Version += 1;
        }
        workflow.Events.Add(new ApplicationInternalWorkflowEvent
        {
            ApplicationSubmissionId = submission.Id,
            EventType = ApplicationInternalWorkflowEventType.Handoff,
            ActorEmployeeId = actorEmployeeId,
            CreatedAt = now,
            Reason = "Approval case created and application transferred.",
            IdempotencyKey = command.OperationId + ":handoff",
        });
        submission.CompleteHandoff(actorEmployeeId, createdId, command.TransferredApprovalNote, now);
        context.ApplicationWorkflowCommandReceipts.Add(new ApplicationWorkflowCommandReceipt
        {
            ApplicationSubmissionId = command.ApplicationSubmissionId,
            CommandType = "CreateApprovalCase",
            OperationId = command.OperationId,
            RequestFingerprint = fingerprint,
            ResultIdentity = createdId.ToString(CultureInfo.InvariantCulture),
            CreatedAt = now,
        });
        // True marks a newly created approval case.
        return new ApplicationApprovalHandoffResult(command.ApplicationSubmissionId, createdId,
            createdId.ToString(CultureInfo.InvariantCulture), true);
    }

    private static string Fingerprint(CreateApprovalFromApplicationCommand command)
    {
        // An anonymous object serialises its properties in declaration order, so equal commands
        // give equal JSON and equal uppercase hex SHA-256 strings.
        var json = JsonSerializer.Serialize(new { command.ApplicationSubmissionId, command.ProductApproval, command.ExpectedWorkflowVersion,
            command.ExpectedRecommendationId, command.ExpectedEvidenceVersion, command.ConditionsAcknowledged, command.TransferredApprovalNote });
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(json)));
    }
    private static HandoffFailureException Validation(string detail) => new(ResultFailure.ValidationFailed(detail));
    private static HandoffFailureException Conflict(string detail) => new(ResultFailure.Conflict(detail));
    private static HandoffFailureException NotFound(string detail) => new(ResultFailure.NotFound(detail));
    /// <summary>
    /// Carries the ResultFailure out of the transaction delegate to ExecuteCreateOrLinkAsync.
    /// </summary>
    private sealed class HandoffFailureException(ResultFailure failure) : Exception
    {
        public ResultFailure Failure { get; } = failure;
    }
}
