/*
 * Writes coverage links: creation records the given creator, update yields a nullable link, and
 * delete returns a boolean.
 */
namespace BririNia.Application.Features.ProductApprovals;

public interface IApprovalCoverageRepository
{
    Task<ApprovalCoverageDto> CreateAsync(ApprovalCoverageCreateDto dto, string? createdBy, CancellationToken cancellationToken);
    Task<ApprovalCoverageDto?> UpdateAsync(ApprovalCoverageUpdateDto dto, CancellationToken cancellationToken);
    Task<bool> DeleteAsync(int id, CancellationToken cancellationToken);
}
