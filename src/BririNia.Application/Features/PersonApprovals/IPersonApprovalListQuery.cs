/*
 * Person approvals two ways: a whole list filtered by search, status and discipline, or one
 * sorted, filtered page.
 */
namespace BririNia.Application.Features.PersonApprovals;

public interface IPersonApprovalListQuery
{
    Task<IEnumerable<PersonApprovalListDto>> GetPersonApprovalsAsync(string search, int status, int? disciplineId, CancellationToken cancellationToken);

    Task<PersonApprovalListPageDto> GetPersonApprovalsPageAsync(PersonApprovalListPageParams parameters, CancellationToken cancellationToken = default);
}
