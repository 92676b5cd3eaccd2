/*
 * Product approvals related to one project, chosen by a type string or as the initial set, each as
 * a full list or as one page with its total count, plus three counts in one call.
 */
using BririNia.Application.Features.ProductApprovals;

namespace BririNia.Application.Features.Projects;

public interface IProjectApprovalRelationshipQuery
{
    Task<List<ProductApprovalForProjectDto>> GetProductApprovalsForProjectAsync(int id, string type, CancellationToken cancellationToken);
    Task<ProjectApprovalRelationshipPageData> GetProductApprovalsForProjectPageAsync(int id, string type, int page, int pageSize, CancellationToken cancellationToken);
    Task<List<ProductApprovalForProjectDto>> GetInitialProjectApprovalsAsync(int id, CancellationToken cancellationToken);
    Task<ProjectApprovalRelationshipPageData> GetInitialProjectApprovalsPageAsync(int id, int page, int pageSize, CancellationToken cancellationToken);
    Task<ProjectApprovalCounts> GetProjectApprovalCountsAsync(int id, CancellationToken cancellationToken);
}
