/*
 * One page of project rows with the total count, page index and page size.
 */
namespace BririNia.Application.Features.Projects;

public class ProjectListPageResultDto
{
    public List<ProjectListDto> Rows { get; set; } = [];
    public int TotalCount { get; set; }
    public int PageIndex { get; set; }
    public int PageSize { get; set; }
}
