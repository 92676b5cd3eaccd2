/*
 * One page of company rows with the total match count, the page index and size of the request, and
 * a summary of active, inactive and active-without-relations counts.
 */
namespace BririNia.Application.Features.Companies;

public class CompanyListPageResultDto
{
    public List<CompanyListPageDto> Rows { get; set; } = [];
    public int TotalCount { get; set; }
    public int PageIndex { get; set; }
    public int PageSize { get; set; }
    public CompanyListPageSummaryDto Summary { get; set; } = new();
}

public class CompanyListPageSummaryDto
{
    public int ActiveCount { get; set; }
    public int InactiveCount { get; set; }
    public int ActiveWithoutRelationsCount { get; set; }
}
