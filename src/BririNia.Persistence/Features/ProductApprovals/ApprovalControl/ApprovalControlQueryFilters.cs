/*
 * Defines the approval control checks as EF Core predicates over product approvals and applies the
 * one a list request asks for. ActiveProductApprovals gives the base set of valid approvals. The
 * common filter hands the query back as it is, and the issue filter narrows it to a single rule.
 */
using System.Linq.Expressions;
using BririNia.Application.Features.ProductApprovals.ApprovalControl;
using BririNia.Domain.Utility;
using BririNia.Persistence.DataAccess.Common;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;
using ProductApproval = BririNia.Domain.Model.ProductApproval;

namespace BririNia.Persistence.Features.ProductApprovals.ApprovalControl;

// The approvals that approval control looks at and the filters of its list, on the rules its summary counts by.
internal static class ApprovalControlQueryFilters
{
    /// <summary>
    /// Unresolved: routing is automatic but no head of research is set.
    /// </summary>
    private static readonly Expression<Func<ProductApproval, bool>> Unresolved = approval =>
        approval.HeadOfResearchId == null &&
        approval.RevisionPortfolioRoutingMode == RevisionPortfolioRoutingMode.Automatic;

    /// <summary>
    /// DirectAssigneesOnly and Excluded match on the routing mode alone, with no check on
    /// assignees.
    /// </summary>
    private static readonly Expression<Func<ProductApproval, bool>> DirectAssigneesOnly = approval =>
        approval.RevisionPortfolioRoutingMode == RevisionPortfolioRoutingMode.DirectAssigneesOnly;

    private static readonly Expression<Func<ProductApproval, bool>> Excluded = approval =>
        approval.RevisionPortfolioRoutingMode == RevisionPortfolioRoutingMode.ExcludedFromPortfolio;

    /// <summary>
    /// Direct routing with no current assignee: the revision officer, quality assurer and control
    /// project manager are each missing or a former employee. A FormerEmployee value of null counts
    /// as current here, because the checks test for != true.
    /// </summary>
    private static readonly Expression<Func<ProductApproval, bool>> DirectWithoutAssignee = approval =>
        approval.RevisionPortfolioRoutingMode == RevisionPortfolioRoutingMode.DirectAssigneesOnly &&
        !(approval.RevisionOfficerId != null && approval.RevisionOfficer!.FormerEmployee != true) &&
        !(approval.QualityAssurerId != null && approval.QualityAssurer!.FormerEmployee != true) &&
        !(approval.ControlProject != null && approval.ControlProject.ProjectManagerId != null &&
          approval.ControlProject.ProjectManager != null &&
          approval.ControlProject.ProjectManager.FormerEmployee != true);

    /// <summary>
    /// True when the head of research, revision officer, quality assurer or control project manager
    /// is marked FormerEmployee == true; null flags do not count.
    /// </summary>
    private static readonly Expression<Func<ProductApproval, bool>> FormerEmployeeRelations = approval =>
        approval.HeadOfResearchId != null && approval.HeadOfResearch!.FormerEmployee == true ||
        approval.RevisionOfficerId != null && approval.RevisionOfficer!.FormerEmployee == true ||
        approval.QualityAssurerId != null && approval.QualityAssurer!.FormerEmployee == true ||
        approval.ControlProject != null && approval.ControlProject.ProjectManager != null &&
        approval.ControlProject.ProjectManager.FormerEmployee == true;

    /// <summary>
    /// Applies only to approvals that have a head of research. True when the revision officer,
    /// quality assurer or control project manager belongs to a different head of research than the
    /// approval.
    /// </summary>
    private static readonly Expression<Func<ProductApproval, bool>> CrossResearchGroupRelations = approval =>
        approval.HeadOfResearchId != null &&
        (approval.RevisionOfficerId != null &&
         approval.RevisionOfficer!.HeadOfResearchId != approval.HeadOfResearchId ||
         approval.QualityAssurerId != null &&
         approval.QualityAssurer!.HeadOfResearchId != approval.HeadOfResearchId ||
         approval.ControlProject != null && approval.ControlProject.ProjectManager != null &&
         approval.ControlProject.ProjectManager.HeadOfResearchId != approval.HeadOfResearchId);

    // The valid product approvals (the summary's TotalValid).
    internal static IQueryable<ProductApproval> ActiveProductApprovals(CertContext dbContext)
    {
        // Valid means an ApprovalStatusId in ApprovalStatusQueryRules.ValidStatusIds, read without
        // tracking.
        var validStatusIds = ApprovalStatusQueryRules.ValidStatusIds;
        return dbContext.ProductApprovals
            .AsNoTracking()
            .Where(approval => validStatusIds.Contains(approval.ApprovalStatusId));
    }

    // The filters that the summary shares with the list; the filter holds none but the issue, which only the list applies.
    internal static IQueryable<ProductApproval> ApplyApprovalControlCommonFilters(
        IQueryable<ProductApproval> query,
        ApprovalControlFilter filter)
    {
        return query;
    }

    internal static IQueryable<ProductApproval> ApplyApprovalControlIssueFilter(
        IQueryable<ProductApproval> query,
        ApprovalControlIssue? issue)
    {
        // Each issue adds exactly one predicate; a null issue, or one not listed, leaves the query
        // unchanged.
        return issue switch
        {
            ApprovalControlIssue.Unresolved => query.Where(Unresolved),
            ApprovalControlIssue.DirectAssigneesOnly => query.Where(DirectAssigneesOnly),
            ApprovalControlIssue.Excluded => query.Where(Excluded),
            ApprovalControlIssue.DirectWithoutAssignee => query.Where(DirectWithoutAssignee),
            ApprovalControlIssue.FormerEmployeeRelations => query.Where(FormerEmployeeRelations),
            ApprovalControlIssue.CrossResearchGroupRelations => query.Where(CrossResearchGroupRelations),
            _ => query
        };
    }
}
