/*
 * Role, optional type code, page and page size for one revision list request; Page and PageSize
 * default to zero, so callers set them.
 */
namespace BririNia.Application.Features.Dashboard;

public sealed class ProjectLeaderRevisionListPageParams
{
    public ProjectLeaderRevisionAssignmentRole AssignmentRole { get; set; }
    public string? ApprovalTypeCode { get; set; }
    public int Page { get; set; }
    public int PageSize { get; set; }
}
