/*
 * Creates and updates person approvals. Each call returns a non-null PersonApprovalDto.
 */
namespace BririNia.Application.Features.PersonApprovals;

public interface IPersonApprovalRepository
{
    Task<PersonApprovalDto> CreatePersonApprovalAsync(PersonApprovalCreateDto personApprovalDto, CancellationToken cancellationToken = default);

    Task<PersonApprovalDto> UpdatePersonApprovalAsync(int personApprovalId, PersonApprovalUpdateDto personApprovalDto, CancellationToken cancellationToken = default);
}
