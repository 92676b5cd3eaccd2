/*
 * Builds one reader's view of an application's internal workflow from a submission that is already
 * loaded. The view covers its tasks, assessments, recommendation, follow-ups, internal
 * attachments, event log, employee list and intake check. Map only reads the graph it is given, so
 * the caller must load every collection it touches. WorkflowEmployeeIds collects the distinct
 * employee ids a summary needs without reading workflow detail rows. They come from tasks,
 * recommendations, follow-ups, attachments, events, project leaders, assessment authors and the
 * assigned head of research. It returns none when no workflow exists.
 */
using System.Text.Json;
using BririNia.Application.Features.Applications;
using BririNia.Application.Features.Applications.Policies;
using BririNia.Application.Features.Applications.Workflow;
using BririNia.Domain.Model;
using BririNia.Domain.Utility;
using BririNia.Persistence.Configuration;
using BririNia.Persistence.Features.Applications.Submissions;
using BririNia.Persistence.Features.Tasks;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.Applications.Workflow;

public sealed partial class ApplicationWorkQueueQuery : IApplicationWorkflowQuery
{
    /// <summary>
    /// Produces the detail for one reader. employeeId decides the current task and is passed to the
    /// assessment mapping together with canReadPeerSubmissions. employeeNames becomes the sorted
    /// employee list and may be null.
    /// </summary>
    public static ApplicationWorkflowDetailDto Map(
        ApplicationSubmission application,
        int employeeId,
        bool canReadPeerSubmissions = false,
        IReadOnlyDictionary<int, string>? employeeNames = null)
    {
        // A submission without an internal workflow still maps. The stage falls back to SicReview,
        // the workflow lists are empty, EvidenceRevision is 0 and WorkflowInitialized is false.
        var workflow = application.InternalWorkflow;
        var tasks = Tasks(application);
        var recommendation = MapRecommendation(workflow);
        // The reader's own open task wins; otherwise the first open unassigned task is shown, and
        // null when neither exists. For example, with open tasks assigned to employee 5 and to
        // nobody, reader 5 gets the first and reader 8 gets the second.
        var task = tasks.FirstOrDefault(task => task.AssignedEmployeeId == employeeId && task.State == ApplicationWorkflowTaskState.Open) ??
            tasks.FirstOrDefault(task => task.AssignedEmployeeId is null && task.State == ApplicationWorkflowTaskState.Open);
        // Only project leader assignments that already carry an assessment id are listed.
        var assessments = application.ProjectLeaderAssignments
            .Where(assignment => assignment.AssessmentId.HasValue)
            .Select(assignment => MapAssessment(assignment, employeeId, canReadPeerSubmissions))
            .ToArray();
        var completed = tasks.Where(task => task.State == ApplicationWorkflowTaskState.Completed).ToArray();
        // Reviewed product group ids are read from their stored form, with an empty array passed
        // as the fallback.
        var reviewedData = workflow is null ? null : new ApplicationWorkflowReviewedDataDto(
            workflow.ReviewedCompanyName, workflow.ReviewedCompanyOrganizationNumber,
            workflow.ReviewedClassification, workflow.ReviewedProductType,
            Read<int[]>(workflow.ReviewedProductGroupIds, []),
            workflow.ReviewedDataVersion, workflow.ReviewedCompanyId,
            workflow.ReviewedApprovalTypeId);
        // Events run newest first, and when two share CreatedAt the higher id comes first.
        // Employees are sorted by name, then by id. The legacy notice appears only for workflows
        // initialized by legacy migration. The intake check is evaluated from the payload JSON and
        // the submission's attachments even when no workflow exists.
        return new ApplicationWorkflowDetailDto(
            application.Id,
            workflow?.Stage ?? ApplicationInternalWorkflowStage.SicReview,
            application.WorkflowVersion,
            task,
            tasks,
            assessments,
            recommendation,
            [],
            completed,
            reviewedData,
            workflow?.FollowUps.Select(followUp => new ApplicationWorkflowFollowUpDto(
                followUp.Id, followUp.Reason, followUp.Question,
                followUp.CoordinatorEmployeeId, followUp.TargetReviewerEmployeeId,
                Read<Guid[]>(followUp.AffectedAssessmentIds, []), followUp.State,
                followUp.ContactChannel, followUp.ContactedAt, followUp.NextFollowUpAt,
                followUp.EvidenceRevision, followUp.Version,
                followUp.ReviewOutcome, followUp.ReviewReason,
                followUp.ContactReference, followUp.ReceivedNote)).ToArray() ?? [],
            workflow?.Attachments.Select(file => new ApplicationInternalAttachmentDto(
                file.Id, file.FollowUpId, file.FileName, file.ContentType, file.SizeBytes,
                file.UploadedByEmployeeId, file.UploadedAt, file.SourceDescription)).ToArray()
            ?? [],
            workflow?.Events.OrderByDescending(value => value.CreatedAt).ThenByDescending(value => value.Id)
                .Select(value => new ApplicationInternalWorkflowEventDto(
                    value.Id, value.EventType.ToString(), value.ActorEmployeeId,
                    value.CreatedAt, value.Reason, value.CorrelationId)).ToArray()
            ?? [],
            (employeeNames ?? new Dictionary<int, string>())
                .Select(value => new ApplicationWorkflowEmployeeDto(value.Key, value.Value))
                .OrderBy(value => value.Name).ThenBy(value => value.EmployeeId).ToArray(),
            WorkflowInitialized: workflow is not null,
            LegacyMigrationNotice: workflow?.InitializationOrigin == ApplicationWorkflowInitializationOrigin.LegacyMigration
                ? "Legacy state requires SIC review."
                : null,
            application.Status,
            application.ArchivedAt,
            application.AssignedHeadOfResearchId,
            employeeId,
            EvidenceRevision: workflow?.EvidenceRevision ?? 0,
            IntakeCheck: ApplicationIntakeCheckPolicy.Evaluate(
                application.PayloadJson,
                [.. application.Attachments.Select(file => new ApplicationIntakeAttachmentMetadata(
                    file.FileName, file.ContentType, file.SizeBytes))],
                application.ApprovalTypeId,
                application.PayloadSchemaVersion));
    }

    /// <summary>
    /// Extracts employee ids that determine reader-specific summary access
    /// without loading workflow detail rows.
    /// </summary>
    private static int[] WorkflowEmployeeIds(ApplicationSubmission application) =>
        application.InternalWorkflow is { } workflow
            ? [.. workflow.Tasks.Select(task => task.AssignedEmployeeId)
                .Concat(workflow.Recommendations.Select(recommendation => (int?)recommendation.AuthorEmployeeId))
                .Concat(workflow.FollowUps.SelectMany(followUp =>
                    new int?[] { followUp.RequestingEmployeeId, followUp.CoordinatorEmployeeId, followUp.TargetReviewerEmployeeId }))
                .Concat(workflow.Attachments.Select(attachment =>
                    (int?)attachment.UploadedByEmployeeId))
                .Concat(workflow.Events.Select(value => value.ActorEmployeeId))
                .Concat(application.ProjectLeaderAssignments.Select(assignment => (int?)assignment.ProjectLeaderId))
                .Concat(application.ProjectLeaderAssignments.SelectMany(assignment =>
                    assignment.AssessmentSubmissions.Select(submission => (int?)submission.AuthorEmployeeId)))
                .Concat([application.AssignedHeadOfResearchId])
                .Where(value => value.HasValue).Select(value => value!.Value).Distinct()]
            : [];
}
