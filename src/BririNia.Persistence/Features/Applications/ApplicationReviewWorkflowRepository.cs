/*
 * Persists the review workflow of application submissions through EF Core. Read-only lookups run
 * untracked and project straight to small records: workflow state, which product group ids exist,
 * and whether an employee may lead research. Most mutating operations load the submission tracked
 * with its related entities, call a domain method on it, and save. They then refresh the
 * navigation properties and map the submission to a detail DTO. Every operation works through the
 * single injected CertContext. An unknown submission id yields null, or simply returns for
 * MarkForwardingSucceededAsync, rather than throwing.
 */
using BririNia.Application.Features.Applications;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.Applications;

public sealed class ApplicationReviewWorkflowRepository : IApplicationReviewWorkflowRepository
{
    private readonly CertContext ctx;

    public ApplicationReviewWorkflowRepository(CertContext context)
    {
        ctx = context;
    }

    /// <summary>
    /// Projects inside the query, so only these columns are read and nothing is tracked; returns
    /// null when no submission has this id.
    /// </summary>
    public Task<ApplicationReviewWorkflowState?> GetStateAsync(Guid id, CancellationToken cancellationToken = default)
        => ctx.ApplicationSubmissions
            .AsNoTracking()
            .Where(submission => submission.Id == id)
            .Select(submission => new ApplicationReviewWorkflowState(
                submission.Id,
                submission.ApprovalTypeId,
                submission.Status,
                submission.ProcessedApprovalId,
                submission.ArchivedAt,
                submission.AssignedHeadOfResearchId))
            .FirstOrDefaultAsync(cancellationToken);

    public async Task<IReadOnlyList<int>> FindExistingProductGroupIdsAsync(
        IReadOnlyCollection<int> ids,
        CancellationToken cancellationToken = default)
    {
        // An empty input returns at once without sending a query.
        if (ids.Count == 0)
        {
            return Array.Empty<int>();
        }

        // Returns only the ids that exist, ascending, one per row, so duplicates in the input
        // collapse. For example, input [7, 3, 3, 99] with rows 3 and 7 gives [3, 7], and a caller
        // can detect unknown ids by comparing against its input.
        return await ctx.ProductGroups
            .AsNoTracking()
            .Where(group => ids.Contains(group.Id))
            .Select(group => group.Id)
            .OrderBy(id => id)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// An employee qualifies only if the id matches, FormerEmployee is not true (null counts as
    /// current), the email is non-empty, and some EmployeeRole links them to a role with that exact
    /// name. Otherwise the result is null.
    /// </summary>
    public Task<EligibleApplicationResearchLeader?> GetEligibleResearchLeaderAsync(
        int employeeId,
        CancellationToken cancellationToken = default)
        => ctx.Employees
            .AsNoTracking()
            .Where(employee =>
                employee.Id == employeeId &&
                employee.FormerEmployee != true &&
                employee.Email != null &&
                employee.Email != string.Empty &&
                ctx.EmployeeRoles.Any(employeeRole =>
                    employeeRole.EmployeeId == employee.Id &&
                    employeeRole.Role.Name == "Forskningsleder"))
            .Select(employee => new EligibleApplicationResearchLeader(
                employee.Id,
                (employee.FirstName + " " + employee.LastName).Trim(),
                employee.Email!))
            .FirstOrDefaultAsync(cancellationToken);

    public async Task<ApplicationSubmissionDetailDto?> UpdateReviewMetadataAsync(
        Guid id,
        ApplicationReviewMetadataPatchDto patch,
        CancellationToken cancellationToken = default)
    {
        var submission = await LoadTrackedAsync(id, cancellationToken);
        if (submission is null)
        {
            return null;
        }

        submission.UpdateReviewMetadata(patch.ApprovalTypeId, patch.SpecialistAreas);
        // The hash set drops duplicate requested ids and gives constant-time lookups for the diff
        // below.
        var requested = patch.ProductGroupIds.ToHashSet();

        // ToList copies the links to remove first, because removing from ProductGroups while
        // enumerating it would throw. With current {1, 2} and requested {2, 3}, link 1 is removed
        // here and link 3 is added below.
        foreach (var link in submission.ProductGroups.Where(link => !requested.Contains(link.ProductGroupId)).ToList())
        {
            submission.ProductGroups.Remove(link);
        }

        var existing = submission.ProductGroups
            .Select(link => link.ProductGroupId)
            .ToHashSet();

        foreach (var productGroupId in requested.Where(productGroupId => !existing.Contains(productGroupId)))
        {
            // New links carry only the two ids; their ProductGroup navigation is filled in by
            // ReloadReferencesAsync after saving.
            submission.ProductGroups.Add(new BririNia.Domain.Model.ApplicationSubmissionProductGroup
            {
                ApplicationSubmissionId = submission.Id,
                ProductGroupId = productGroupId
            });
        }

        await ctx.SaveChangesAsync(cancellationToken);
        // The domain call may have changed foreign keys whose navigations were loaded earlier, so
        // they are reloaded before mapping.
        await ReloadReferencesAsync(submission, cancellationToken);
        return ApplicationSubmissionMapper.MapDetail(submission);
    }

    public async Task<ApplicationSubmissionDetailDto?> AssignForForwardingAsync(
        Guid id,
        int headOfResearchId,
        DateTime assignedAt,
        CancellationToken cancellationToken = default)
    {
        var submission = await LoadTrackedAsync(id, cancellationToken);
        if (submission is null)
        {
            return null;
        }

        submission.AssignForForwarding(headOfResearchId, assignedAt);
        await ctx.SaveChangesAsync(cancellationToken);
        await ReloadReferencesAsync(submission, cancellationToken);
        return ApplicationSubmissionMapper.MapDetail(submission);
    }

    public async Task MarkForwardingSucceededAsync(
        Guid id,
        DateTime forwardedAt,
        CancellationToken cancellationToken = default)
    {
        // Loaded tracked without includes, since no DTO is built; an unknown id returns silently
        // without saving.
        var submission = await ctx.ApplicationSubmissions.FirstOrDefaultAsync(value => value.Id == id, cancellationToken);
        if (submission is null)
        {
            return;
        }

        submission.MarkForwardingSucceeded(forwardedAt);
        await ctx.SaveChangesAsync(cancellationToken);
    }

    public async Task<ApplicationSubmissionDetailDto?> ArchiveAsync(
        Guid id,
        int employeeId,
        DateTime archivedAt,
        CancellationToken cancellationToken = default)
    {
        var submission = await LoadTrackedAsync(id, cancellationToken);
        if (submission is null)
        {
            return null;
        }

        submission.Archive(employeeId, archivedAt);
        await ctx.SaveChangesAsync(cancellationToken);
        await ReloadReferencesAsync(submission, cancellationToken);
        return ApplicationSubmissionMapper.MapDetail(submission);
    }

    public async Task<ApplicationSubmissionDetailDto?> RestoreAsync(
        Guid id,
        CancellationToken cancellationToken = default)
    {
        var submission = await LoadTrackedAsync(id, cancellationToken);
        if (submission is null)
        {
            return null;
        }

        submission.Restore();
        await ctx.SaveChangesAsync(cancellationToken);
        return ApplicationSubmissionMapper.MapDetail(submission);
    }

    /// <summary>
    /// Tracked load with every navigation the detail mapper reads, so changes made through the
    /// domain methods are picked up by SaveChangesAsync.
    /// </summary>
    private Task<BririNia.Domain.Model.ApplicationSubmission?> LoadTrackedAsync(
        Guid id,
        CancellationToken cancellationToken)
        => ctx.ApplicationSubmissions
            .Include(submission => submission.Attachments)
            .Include(submission => submission.Applicant)
            .Include(submission => submission.Company)
            .Include(submission => submission.ProcessedApproval)
            .Include(submission => submission.AssignedHeadOfResearch)
            .Include(submission => submission.ArchivedByEmployee)
            .Include(submission => submission.ProductGroups)
                .ThenInclude(link => link.ProductGroup)
            .FirstOrDefaultAsync(submission => submission.Id == id, cancellationToken);

    private async Task ReloadReferencesAsync(
        BririNia.Domain.Model.ApplicationSubmission submission,
        CancellationToken cancellationToken)
    {
        // Each reference is loaded only when its foreign key is set; a null key leaves nothing to
        // load.
        if (submission.AssignedHeadOfResearchId.HasValue)
        {
            await ctx.Entry(submission).Reference(value => value.AssignedHeadOfResearch).LoadAsync(cancellationToken);
        }

        if (submission.ArchivedByEmployeeId.HasValue)
        {
            await ctx.Entry(submission).Reference(value => value.ArchivedByEmployee).LoadAsync(cancellationToken);
        }

        // The product group links are always requeried with their ProductGroup included, so newly
        // added links have their group populated for mapping.
        await ctx.Entry(submission)
            .Collection(value => value.ProductGroups)
            .Query()
            .Include(link => link.ProductGroup)
            .LoadAsync(cancellationToken);
    }
}
