/*
 * Reads approval disciplines, approval standards and scopes from CertContext and maps them to
 * DTOs. Both public discipline methods delegate to one helper, so they return the same result. The
 * helper runs three no-tracking queries in sequence: first disciplines, then the standards and
 * scopes whose discipline id is among those loaded. It then groups standards and scopes by
 * discipline id and attaches each group to its discipline.
 */
using BririNia.Application.Features.ApprovalDisciplines;
using BririNia.Domain.Model;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;
namespace BririNia.Persistence.Features.ApprovalDisciplines;

public sealed class ApprovalDisciplineQuery : IApprovalDisciplineQuery
{
    private readonly CertContext _dbContext;

    public ApprovalDisciplineQuery(CertContext dbContext)
    {
        _dbContext = dbContext;
    }

    public Task<List<ApprovalDisciplineDto>> GetApprovalDisciplinesAsync(
        CancellationToken cancellationToken)
    {
        return GetApprovalDisciplineDtosAsync(cancellationToken);
    }

    /// <summary>
    /// Uses the same helper as GetApprovalDisciplinesAsync, so both methods attach standards and
    /// scopes to each discipline.
    /// </summary>
    public Task<List<ApprovalDisciplineDto>> GetApprovalDisciplinesWithApprovalStandardsAsync(
        CancellationToken cancellationToken)
    {
        return GetApprovalDisciplineDtosAsync(cancellationToken);
    }

    public async Task<List<ApprovalStandardDto>> GetApprovalStandardsAsync(
        CancellationToken cancellationToken)
    {
        // Loads every standard, including those without a discipline id, and projects them in
        // memory.
        var approvalStandards = await _dbContext.ApprovalStandards
            .ToListAsync(cancellationToken);

        return approvalStandards
            .Select(ApprovalDisciplineProjection.ToDto)
            .ToList();
    }

    private async Task<List<ApprovalDisciplineDto>> GetApprovalDisciplineDtosAsync(
        CancellationToken cancellationToken)
    {
        var approvalDisciplines = await _dbContext.ApprovalDisciplines
            .AsNoTracking()
            .ToListAsync(cancellationToken);

        var approvalDisciplineIds = approvalDisciplines
            .Select(x => x.Id)
            .ToList();

        // Standards with a null discipline id are filtered out here, which lets the grouping below
        // read .Value without hitting null.
        var approvalStandards = await _dbContext.ApprovalStandards
            .AsNoTracking()
            .Where(x =>
                x.ApprovalDisciplineId.HasValue &&
                approvalDisciplineIds.Contains(x.ApprovalDisciplineId.Value))
            .ToListAsync(cancellationToken);

        // For example, standards with discipline ids 1, 1 and 3 give {1: [a, b], 3: [c]}.
        var approvalStandardsByDisciplineId = approvalStandards
            .GroupBy(x => x.ApprovalDisciplineId!.Value)
            .ToDictionary(
                x => x.Key,
                x => x.ToList());

        var scopes = await _dbContext.Scopes
            .AsNoTracking()
            .Where(x => approvalDisciplineIds.Contains(x.ApprovalDisciplineId))
            .ToListAsync(cancellationToken);

        var scopesByDisciplineId = scopes
            .GroupBy(x => x.ApprovalDisciplineId)
            .ToDictionary(
                x => x.Key,
                x => x.ToList());

        // GetValueOrDefault returns null for a discipline with no group, so such disciplines get
        // empty lists instead.
        return approvalDisciplines
            .Select(approvalDiscipline => ApprovalDisciplineProjection.ToDto(
                approvalDiscipline,
                approvalStandardsByDisciplineId.GetValueOrDefault(approvalDiscipline.Id) ?? new List<ApprovalStandard>(),
                scopesByDisciplineId.GetValueOrDefault(approvalDiscipline.Id) ?? new List<Scopes>()))
            .ToList();
    }
}
