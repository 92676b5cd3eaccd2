/*
 * One page of rows, plus the total count across all pages and the page's index and size.
 */
namespace BririNia.Application.Features.PersonApprovals;

public class PersonApprovalListPageDto
{
    public List<PersonApprovalListDto> Rows { get; set; } = [];
    public int TotalCount { get; set; }
    public int PageIndex { get; set; }
    public int PageSize { get; set; }
}
