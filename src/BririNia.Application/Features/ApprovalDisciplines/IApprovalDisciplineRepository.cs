/*
 * Write-side access for disciplines and standards: load one by id, count what refers to it, then
 * create, update or delete it. Updates and deletes take the loaded domain entity instead of an id,
 * so a caller fetches it first with the matching Get method, whose nullable result must be
 * checked. Creates take only the DTO and hand back the stored record as a DTO.
 */
using BririNia.Domain.Model;

namespace BririNia.Application.Features.ApprovalDisciplines;

public interface IApprovalDisciplineRepository
{
    Task<ApprovalDiscipline?> GetApprovalDisciplineAsync(int approvalDisciplineId, CancellationToken cancellationToken);
    Task<ApprovalStandard?> GetApprovalStandardAsync(int approvalStandardId, CancellationToken cancellationToken);
    /// <summary>
    /// Discipline and standard counts share one result type, so a caller can see what still links
    /// to a record before deleting it.
    /// </summary>
    Task<ApprovalDisciplineAssociations> GetApprovalDisciplineAssociationsAsync(int approvalDisciplineId, CancellationToken cancellationToken);
    Task<ApprovalDisciplineAssociations> GetApprovalStandardAssociationsAsync(int approvalStandardId, CancellationToken cancellationToken);
    Task<ApprovalDisciplineDto> CreateApprovalDisciplineAsync(ApprovalDisciplineCreateUpdateDto approvalDiscipline, CancellationToken cancellationToken);
    Task<ApprovalDisciplineDto> UpdateApprovalDisciplineAsync(ApprovalDiscipline approvalDiscipline, ApprovalDisciplineCreateUpdateDto update, CancellationToken cancellationToken);
    Task<ApprovalStandardDto> CreateApprovalStandardAsync(ApprovalStandardCreateUpdateDto approvalStandard, CancellationToken cancellationToken);
    Task<ApprovalStandardDto> UpdateApprovalStandardAsync(ApprovalStandard approvalStandard, ApprovalStandardCreateUpdateDto update, CancellationToken cancellationToken);
    Task DeleteApprovalDisciplineAsync(ApprovalDiscipline approvalDiscipline, CancellationToken cancellationToken);
    Task DeleteApprovalStandardAsync(ApprovalStandard approvalStandard, CancellationToken cancellationToken);
}
