/*
 * Writes duplicate links: create and reassign take the creator's name, update returns a nullable
 * link, delete returns a boolean, and reassign returns nothing.
 */
namespace BririNia.Application.Features.ProductApprovals;

public interface IApprovalDuplicateRepository
{
    Task<ApprovalDuplicateDto> CreateAsync(ApprovalDuplicateCreateDto dto, string? createdBy, CancellationToken cancellationToken);
    Task<ApprovalDuplicateDto?> UpdateAsync(ApprovalDuplicateUpdateDto dto, CancellationToken cancellationToken);
    Task<bool> DeleteAsync(int id, CancellationToken cancellationToken);
    Task ReassignAsync(ApprovalDuplicateReassignDto dto, string? createdBy, CancellationToken cancellationToken);
}
