/*
 * Reads active product approvals through EF Core and serves both a KPI summary and one sorted,
 * paged page of list rows. Both public methods start from the base query returned by
 * ApprovalControlQueryFilters.ActiveProductApprovals and pass it to BuildSummaryAsync for the
 * counts. GetPageAsync goes through four steps in order: it applies the common filter, builds the
 * summary, applies the issue filter, and then counts, sorts, pages and projects the rows. The
 * per-row flags in the projection repeat the predicates counted in BuildSummaryAsync, so a change
 * to one set of conditions must be copied to the other, or the row flags and the KPI numbers will
 * disagree.
 */
using BririNia.Application.Common.ListPages;
using BririNia.Application.Features.ProductApprovals.ApprovalControl;
using BririNia.Domain.Utility;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.ProductApprovals.ApprovalControl;

/// <summary>
/// Query implementation for approval control focused on active approvals.
/// </summary>
/// <param name="dbContext">The EF Core database context.</param>
public sealed class ApprovalControlQuery(
    CertContext dbContext)
    : IApprovalControlQuery
{
    /// <summary>
    /// Returns the KPI summary across all valid approvals.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>KPI values for approval control.</returns>
    public async Task<ApprovalControlSummaryDto> GetSummaryAsync(
        CancellationToken cancellationToken = default)
    {
        // The base query goes straight to BuildSummaryAsync with no list filter. These KPIs
        // therefore cover every approval the base query returns, while the summary inside
        // GetPageAsync is narrowed by the common filter.
        return await BuildSummaryAsync(
            ApprovalControlQueryFilters.ActiveProductApprovals(dbContext),
            cancellationToken);
    }

    /// <summary>
    /// Returns one page of the approval control list.
    /// </summary>
    /// <param name="parameters">Filter, sort and paging parameters.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Paged rows of the approval control list.</returns>
    public async Task<ApprovalControlListPageDto> GetPageAsync(
        ApprovalControlListPageParams parameters,
        CancellationToken cancellationToken = default)
    {
        // A null request is replaced by a new parameters object, so paging, sorting and filtering
        // fall back to whatever defaults that type declares.
        parameters ??= new ApprovalControlListPageParams();
        // This assigns the filter on the caller's own parameters object when it was null, so the
        // caller sees the change. It also lets the rest of the method read parameters.Filter.Issue
        // without a null check.
        parameters.Filter ??= new ApprovalControlFilter();

        // The KPI filter is deliberately not narrowed to the same view as the list.
        var filteredQuery = ApprovalControlQueryFilters.ApplyApprovalControlCommonFilters(
            ApprovalControlQueryFilters.ActiveProductApprovals(dbContext),
            parameters.Filter);

        // The summary is built after the common filter but before the issue filter. Its counts can
        // therefore be larger than TotalCount. For example, 40 approvals may pass the common
        // filter while only 6 of them match the selected issue. The summary runs as its own
        // database round trip.
        var summary = await BuildSummaryAsync(filteredQuery, cancellationToken);

        // The issue filter narrows only the list rows and TotalCount. It does not affect the
        // summary computed above.
        var query = ApprovalControlQueryFilters.ApplyApprovalControlIssueFilter(
            filteredQuery,
            parameters.Filter.Issue);

        // The count runs on the fully filtered query before any sort or paging, so TotalCount is
        // the number of matching rows across all pages, not the size of this page.
        var totalCount = await query.CountAsync(cancellationToken);

        // The sort must come before Skip and Take, or the database may return any page of rows.
        // Skip is PageIndex times PageSize: with PageIndex 2 and PageSize 25 it skips 50 rows and
        // returns rows 51 to 75. Code joins the type code, a space and the number, so an approval
        // with no type gets a Code that starts with a space. DirectRoutingWithoutAssignee is true
        // for direct routing when none of revision officer, quality assurer or control project
        // manager is set and not marked as a former employee. A FormerEmployee value of null
        // counts as still employed. HasCrossResearchGroupRelation needs a head of research, plus
        // at least one linked person whose own HeadOfResearchId differs from the approval's.
        var rows = await ApplySort(query, parameters.SortField, parameters.SortDirection)
            .Skip(parameters.PageIndex * parameters.PageSize)
            .Take(parameters.PageSize)
            .Select(approval => new ApprovalControlListRowDto
            {
                Id = approval.Id,
                Code = (approval.ApprovalType != null ? approval.ApprovalType.Code : "") + " " + approval.Number,
                Name = approval.Name,
                ApprovalTypeId = approval.ApprovalTypeId,
                HolderName = approval.Holder != null ? approval.Holder.Name : null,
                ApprovalStatusName = approval.ApprovalStatus != null ? approval.ApprovalStatus.Name : "",
                ValidToDate = approval.ValidToDate,
                ApprovalOfficerId = approval.ApprovalOfficerId,
                ApprovalOfficerName = approval.ApprovalOfficer != null
                    ? approval.ApprovalOfficer.FirstName + " " + approval.ApprovalOfficer.LastName
                    : null,
                HeadOfResearchId = approval.HeadOfResearchId,
                HeadOfResearchName = approval.HeadOfResearch != null
                    ? approval.HeadOfResearch.FirstName + " " + approval.HeadOfResearch.LastName
                    : null,
                RevisionOfficerId = approval.RevisionOfficerId,
                RevisionOfficerName = approval.RevisionOfficer != null
                    ? approval.RevisionOfficer.FirstName + " " + approval.RevisionOfficer.LastName
                    : null,
                QualityAssurerId = approval.QualityAssurerId,
                QualityAssurerName = approval.QualityAssurer != null
                    ? approval.QualityAssurer.FirstName + " " + approval.QualityAssurer.LastName
                    : null,
                ControlProjectId = approval.ControlProjectId,
                ControlProjectManagerId = approval.ControlProject != null ? approval.ControlProject.ProjectManagerId : null,
                ControlProjectManagerName = approval.ControlProject != null && approval.ControlProject.ProjectManager != null
                    ? approval.ControlProject.ProjectManager.FirstName + " " +
                      approval.ControlProject.ProjectManager.LastName
                    : null,
                RevisionPortfolioRoutingMode = approval.RevisionPortfolioRoutingMode,
                RevisionPortfolioRoutingReason = approval.RevisionPortfolioRoutingReason,
                IsUnresolved = approval.HeadOfResearchId == null &&
                    approval.RevisionPortfolioRoutingMode == RevisionPortfolioRoutingMode.Automatic,
                DirectRoutingWithoutAssignee =
                    approval.RevisionPortfolioRoutingMode == RevisionPortfolioRoutingMode.DirectAssigneesOnly &&
                    !(approval.RevisionOfficerId != null && approval.RevisionOfficer!.FormerEmployee != true) &&
                    !(approval.QualityAssurerId != null && approval.QualityAssurer!.FormerEmployee != true) &&
                    !(approval.ControlProject != null && approval.ControlProject.ProjectManagerId != null &&
                      approval.ControlProject.ProjectManager != null &&
                      approval.ControlProject.ProjectManager.FormerEmployee != true),
                HasFormerEmployeeRelation =
                    approval.HeadOfResearchId != null && approval.HeadOfResearch!.FormerEmployee == true ||
                    approval.RevisionOfficerId != null && approval.RevisionOfficer!.FormerEmployee == true ||
                    approval.QualityAssurerId != null && approval.QualityAssurer!.FormerEmployee == true ||
                    approval.ControlProject != null && approval.ControlProject.ProjectManager != null &&
                    approval.ControlProject.ProjectManager.FormerEmployee == true,
                HasCrossResearchGroupRelation =
                    approval.HeadOfResearchId != null &&
                    (approval.RevisionOfficerId != null && approval.RevisionOfficer!.HeadOfResearchId != approval.HeadOfResearchId ||
                     approval.QualityAssurerId != null && approval.QualityAssurer!.HeadOfResearchId != approval.HeadOfResearchId ||
                     approval.ControlProject != null && approval.ControlProject.ProjectManager != null &&
                     approval.ControlProject.ProjectManager.HeadOfResearchId != approval.HeadOfResearchId),
            })
            .ToListAsync(cancellationToken);

        // PageIndex and PageSize are echoed from the request as they are, after the null
        // defaulting above, and are not clamped to the actual number of pages.
        return new ApprovalControlListPageDto
        {
            Rows = rows,
            TotalCount = totalCount,
            PageIndex = parameters.PageIndex,
            PageSize = parameters.PageSize,
            Summary = summary,
        };
    }

    /// <summary>
    /// Builds the KPI summary from a base query already prepared on the query side.
    /// </summary>
    /// <param name="query">Base query over <c>ProductApproval</c> with optional common filter.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>KPI values for approval control.</returns>
    private static async Task<ApprovalControlSummaryDto> BuildSummaryAsync(
        IQueryable<global::BririNia.Domain.Model.ProductApproval> query,
        CancellationToken cancellationToken)
    {
        // Grouping on the constant 1 puts every row into one group, so all the conditional counts
        // come back from a single query. When the query matches no rows there is no group,
        // SingleOrDefaultAsync yields null, and the ?? returns a new DTO holding its default
        // values. For example, with 10 approvals of which 3 use DirectAssigneesOnly and 1 of those
        // 3 has no active assignee, TotalValid is 10, DirectAssigneesOnly is 3 and
        // DirectWithoutAssignee is 1. DirectWithoutAssignee is always a subset of
        // DirectAssigneesOnly. Unresolved counts only automatic routing with no head of research.
        return await query
            .GroupBy(_ => 1)
            .Select(group => new ApprovalControlSummaryDto
            {
                TotalValid = group.Count(),
                Unresolved = group.Count(approval =>
                    approval.HeadOfResearchId == null &&
                    approval.RevisionPortfolioRoutingMode == RevisionPortfolioRoutingMode.Automatic),
                DirectAssigneesOnly = group.Count(approval =>
                    approval.RevisionPortfolioRoutingMode == RevisionPortfolioRoutingMode.DirectAssigneesOnly),
                Excluded = group.Count(approval =>
                    approval.RevisionPortfolioRoutingMode == RevisionPortfolioRoutingMode.ExcludedFromPortfolio),
                DirectWithoutAssignee = group.Count(approval =>
                    approval.RevisionPortfolioRoutingMode == RevisionPortfolioRoutingMode.DirectAssigneesOnly &&
                    !(approval.RevisionOfficerId != null && approval.RevisionOfficer!.FormerEmployee != true) &&
                    !(approval.QualityAssurerId != null && approval.QualityAssurer!.FormerEmployee != true) &&
                    !(approval.ControlProject != null && approval.ControlProject.ProjectManagerId != null &&
                      approval.ControlProject.ProjectManager != null &&
                      approval.ControlProject.ProjectManager.FormerEmployee != true)),
                FormerEmployeeRelations = group.Count(approval =>
                    approval.HeadOfResearchId != null && approval.HeadOfResearch!.FormerEmployee == true ||
                    approval.RevisionOfficerId != null && approval.RevisionOfficer!.FormerEmployee == true ||
                    approval.QualityAssurerId != null && approval.QualityAssurer!.FormerEmployee == true ||
                    approval.ControlProject != null && approval.ControlProject.ProjectManager != null &&
                    approval.ControlProject.ProjectManager.FormerEmployee == true),
                CrossResearchGroupRelations = group.Count(approval =>
                    approval.HeadOfResearchId != null &&
                    (approval.RevisionOfficerId != null &&
                     approval.RevisionOfficer!.HeadOfResearchId != approval.HeadOfResearchId ||
                     approval.QualityAssurerId != null &&
                     approval.QualityAssurer!.HeadOfResearchId != approval.HeadOfResearchId ||
                     approval.ControlProject != null && approval.ControlProject.ProjectManager != null &&
                     approval.ControlProject.ProjectManager.HeadOfResearchId != approval.HeadOfResearchId)),
            })
            .SingleOrDefaultAsync(cancellationToken)
            ?? new ApprovalControlSummaryDto();
    }

    /// <summary>
    /// Applies the configured sort to the query, including a stable tie-breaker.
    /// </summary>
    /// <param name="query">Query with active filters.</param>
    /// <param name="field">Sort field from the grid request.</param>
    /// <param name="direction">Sort direction from the grid request.</param>
    /// <returns>Sorted query before paging.</returns>
    private static IOrderedQueryable<global::BririNia.Domain.Model.ProductApproval> ApplySort(
        IQueryable<global::BririNia.Domain.Model.ProductApproval> query,
        ApprovalControlSortField field,
        ListPageSortDirection direction)
    {
        // Only Desc sorts descending; any other direction value sorts ascending.
        var descending = direction == ListPageSortDirection.Desc;

        // Every branch ends with an ascending ThenBy on Id, even when sorting descending. Rows
        // with equal sort keys then keep a fixed order between requests, so the same row cannot
        // appear on two pages or be skipped. Person columns sort by last name, a space, then first
        // name, while the rows display first name first. A missing related person gives a null
        // sort key. Any field not listed falls to the default branch, which sorts by approval type
        // code, then number, both in the chosen direction, then Id. A missing approval type sorts
        // as an empty code there.
        return field switch
        {
            ApprovalControlSortField.Name => descending
                ? query.OrderByDescending(approval => approval.Name).ThenBy(approval => approval.Id)
                : query.OrderBy(approval => approval.Name).ThenBy(approval => approval.Id),
            ApprovalControlSortField.Holder => descending
                ? query.OrderByDescending(approval => approval.Holder != null ? approval.Holder.Name : null).ThenBy(approval => approval.Id)
                : query.OrderBy(approval => approval.Holder != null ? approval.Holder.Name : null).ThenBy(approval => approval.Id),
            ApprovalControlSortField.HeadOfResearch => descending
                ? query.OrderByDescending(approval =>
                    approval.HeadOfResearch != null
                        ? approval.HeadOfResearch.LastName + " " + approval.HeadOfResearch.FirstName
                        : null).ThenBy(approval => approval.Id)
                : query.OrderBy(approval =>
                    approval.HeadOfResearch != null
                        ? approval.HeadOfResearch.LastName + " " + approval.HeadOfResearch.FirstName
                        : null).ThenBy(approval => approval.Id),
            ApprovalControlSortField.RevisionOfficer => descending
                ? query.OrderByDescending(approval =>
                    approval.RevisionOfficer != null
                        ? approval.RevisionOfficer.LastName + " " + approval.RevisionOfficer.FirstName
                        : null).ThenBy(approval => approval.Id)
                : query.OrderBy(approval =>
                    approval.RevisionOfficer != null
                        ? approval.RevisionOfficer.LastName + " " + approval.RevisionOfficer.FirstName
                        : null).ThenBy(approval => approval.Id),
            ApprovalControlSortField.QualityAssurer => descending
                ? query.OrderByDescending(approval =>
                    approval.QualityAssurer != null
                        ? approval.QualityAssurer.LastName + " " + approval.QualityAssurer.FirstName
                        : null).ThenBy(approval => approval.Id)
                : query.OrderBy(approval =>
                    approval.QualityAssurer != null
                        ? approval.QualityAssurer.LastName + " " + approval.QualityAssurer.FirstName
                        : null).ThenBy(approval => approval.Id),
            ApprovalControlSortField.ControlProjectManager => descending
                ? query.OrderByDescending(approval =>
                    approval.ControlProject != null && approval.ControlProject.ProjectManager != null
                        ? approval.ControlProject.ProjectManager.LastName + " " + approval.ControlProject.ProjectManager.FirstName
                        : null).ThenBy(approval => approval.Id)
                : query.OrderBy(approval =>
                    approval.ControlProject != null && approval.ControlProject.ProjectManager != null
                        ? approval.ControlProject.ProjectManager.LastName + " " + approval.ControlProject.ProjectManager.FirstName
                        : null).ThenBy(approval => approval.Id),
            ApprovalControlSortField.ValidToDate => descending
                ? query.OrderByDescending(approval => approval.ValidToDate).ThenBy(approval => approval.Id)
                : query.OrderBy(approval => approval.ValidToDate).ThenBy(approval => approval.Id),
            ApprovalControlSortField.RoutingMode => descending
                ? query.OrderByDescending(approval => approval.RevisionPortfolioRoutingMode).ThenBy(approval => approval.Id)
                : query.OrderBy(approval => approval.RevisionPortfolioRoutingMode).ThenBy(approval => approval.Id),
            _ => descending
                ? query
                    .OrderByDescending(approval => approval.ApprovalType != null ? approval.ApprovalType.Code : "")
                    .ThenByDescending(approval => approval.Number)
                    .ThenBy(approval => approval.Id)
                : query
                    .OrderBy(approval => approval.ApprovalType != null ? approval.ApprovalType.Code : "")
                    .ThenBy(approval => approval.Number)
                    .ThenBy(approval => approval.Id),
        };
    }
}
