/*
 * Read-side lists: disciplines alone, disciplines with their standards, and all standards on their
 * own.
 */
namespace BririNia.Application.Features.ApprovalDisciplines;

public interface IApprovalDisciplineQuery
{
    Task<List<ApprovalDisciplineDto>> GetApprovalDisciplinesAsync(CancellationToken cancellationToken);
    Task<List<ApprovalDisciplineDto>> GetApprovalDisciplinesWithApprovalStandardsAsync(CancellationToken cancellationToken);
    Task<List<ApprovalStandardDto>> GetApprovalStandardsAsync(CancellationToken cancellationToken);
}
