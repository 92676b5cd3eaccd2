/*
 * Builds LINQ filters that limit product approvals, and the notifications about them, to what one
 * employee may see. Every method only composes an IQueryable, so nothing reaches the database
 * until the caller enumerates the result. At that point the project and message subqueries become
 * part of that single query. Approval visibility is chosen from the flags on
 * RevisionPortfolioAccess. The notification filter reuses that approval filter after portfolio
 * routing.
 */
using System.Linq.Expressions;
using BririNia.Application.Features.Notifications;
using BririNia.Application.Features.ProductApprovals;
using BririNia.Domain.Model;
using BririNia.Persistence.Model.Entities;

namespace BririNia.Persistence.Features.ProductApprovals;

public static class RevisionPortfolioAccessScope
{
    /// <summary>
    /// An employee is assigned to an approval as its revision officer, as its quality assurer, or
    /// as project manager of its control project. The null check keeps approvals without a control
    /// project out of the third test.
    /// </summary>
    public static IQueryable<ProductApproval>
        ApplyRevisionPortfolioEmployeeAssignmentScope(
            this IQueryable<ProductApproval> query,
            int employeeId)
    {
        return query.Where(approval =>
            approval.RevisionOfficerId == employeeId
            || approval.QualityAssurerId == employeeId
            || (approval.ControlProject != null
                && approval.ControlProject.ProjectManagerId == employeeId));
    }

    public static IQueryable<ProductApproval> ApplyRevisionPortfolioAccessScope(
        this IQueryable<ProductApproval> query,
        IQueryable<Project> projects,
        RevisionPortfolioAccess access)
    {
        // The checks run in order, and the first matching flag decides the scope.
        if (access.CanReadAllPortfolios)
        {
            return query;
        }

        if (!access.HasScopedPortfolioReadAccess)
        {
            // A filter that is always false yields an empty result while the caller can still
            // compose further operators onto the query.
            return query.Where(_ => false);
        }

        // The combined scope is the union of own-research and project-leader visibility. For
        // employee 7 whose ProjectLeaderHeadOfResearchId is 3, it matches approvals headed by 7 or
        // 3. It also matches approvals with 7 as officer or assurer, or whose control project 7
        // manages.
        if (access.CanReadOwnResearchPortfolio
            && access.CanReadProjectLeaderPortfolio)
        {
            var managerId = access.EmployeeId;
            var projectLeaderHeadOfResearchId = access.ProjectLeaderHeadOfResearchId;
            var managedControlProjectIds =
                BuildManagedControlProjectIds(projects, managerId);

            return query.Where(approval =>
                approval.HeadOfResearchId == managerId
                || (projectLeaderHeadOfResearchId.HasValue
                    && approval.HeadOfResearchId == projectLeaderHeadOfResearchId.Value)
                || approval.RevisionOfficerId == managerId
                || approval.QualityAssurerId == managerId
                || managedControlProjectIds
                    .Contains(approval.ControlProjectId));
        }

        if (access.CanReadOwnResearchPortfolio)
        {
            return query.Where(approval =>
                approval.HeadOfResearchId == access.EmployeeId);
        }

        // Any remaining scoped case falls through to the project-leader filter.
        return ApplyProjectLeaderPortfolioScope(
            query,
            projects,
            access);
    }

    public static IQueryable<UserNotification> ApplyNotificationVisibilityScope(
        this IQueryable<UserNotification> notifications,
        IQueryable<ProductApproval> approvals,
        IQueryable<Project> projects,
        IQueryable<ProductApprovalRevisionPortfolioMessage> revisionPortfolioMessages,
        IQueryable<RevisionChecklistTaskMessage> revisionChecklistTaskMessages,
        UserNotificationVisibilityScope scope)
    {
        // Approval ids are routed first and then scoped, and they stay a subquery rather than a
        // loaded list.
        var visibleApprovalIds = RevisionPortfolioRoutingQuery
            .ApplyRevisionPortfolioRouting(approvals)
            .ApplyRevisionPortfolioAccessScope(
                projects,
                scope.RevisionPortfolioAccess)
            .Select(approval => approval.Id);

        // A portfolio-message notification is kept only when it is addressed to the scoped
        // employee and its approval is visible. Its referenced message must also exist and belong
        // to that same approval.
        var revisionPortfolioNotifications =
            notifications
                .OfType<RevisionPortfolioMessageNotification>()
                .Where(notification =>
                    notification.RecipientEmployeeId == scope.EmployeeId
                    && visibleApprovalIds.Contains(notification.ProductApprovalId)
                    && revisionPortfolioMessages.Any(message =>
                        message.Id == notification.RevisionPortfolioMessageId
                        && message.ProductApprovalId
                            == notification.ProductApprovalId))
                .Select(notification => notification.Id);

        // A checklist-message notification needs the same recipient and visible approval. Its task
        // message only has to exist by id.
        var revisionChecklistNotifications =
            notifications
                .OfType<RevisionChecklistMessageNotification>()
                .Where(notification =>
                    notification.RecipientEmployeeId == scope.EmployeeId
                    && visibleApprovalIds.Contains(notification.ProductApprovalId)
                    && revisionChecklistTaskMessages.Any(entry =>
                        entry.Id == notification.RevisionChecklistTaskMessageId))
                .Select(notification => notification.Id);

        // Union merges the two id sets without duplicates. Notifications of any other subtype
        // never enter either set.
        var allVisibleIds = revisionPortfolioNotifications
            .Union(revisionChecklistNotifications);

        // Filtering the base set by id returns the result as plain UserNotification rows.
        return notifications.Where(n => allVisibleIds.Contains(n.Id));
    }

    private static IQueryable<ProductApproval> ApplyProjectLeaderPortfolioScope(
        IQueryable<ProductApproval> query,
        IQueryable<Project> projects,
        RevisionPortfolioAccess access)
    {
        var employeeId = access.EmployeeId;
        var projectLeaderHeadOfResearchId = access.ProjectLeaderHeadOfResearchId;
        var managedControlProjectIds =
            BuildManagedControlProjectIds(projects, employeeId);

        // When ProjectLeaderHeadOfResearchId is null, the head-of-research clause is false.
        // Visibility then rests only on the officer, assurer and managed-project tests.
        return query.Where(approval =>
            (projectLeaderHeadOfResearchId.HasValue
             && approval.HeadOfResearchId
                == projectLeaderHeadOfResearchId.Value)
            || approval.RevisionOfficerId == employeeId
            || approval.QualityAssurerId == employeeId
            || managedControlProjectIds.Contains(approval.ControlProjectId));
    }

    /// <summary>
    /// Ids are cast to int? so that Contains can compare them with the nullable ControlProjectId.
    /// Because every produced id is non-null, an approval without a control project never matches.
    /// </summary>
    private static IQueryable<int?> BuildManagedControlProjectIds(
        IQueryable<Project> projects,
        int employeeId)
    {
        return projects
            .Where(project => project.ProjectManagerId == employeeId)
            .Select(project => (int?)project.Id);
    }
}
