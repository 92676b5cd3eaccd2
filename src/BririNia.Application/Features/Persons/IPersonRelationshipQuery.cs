/*
 * Lists what a person is linked to: the projects and product approvals they manage, and the
 * product approvals where they are holder or holder contact.
 */
using BririNia.Application.Features.ProductApprovals;
using BririNia.Application.Features.Projects;

namespace BririNia.Application.Features.Persons;

public interface IPersonRelationshipQuery
{
    Task<List<ProjectSimpleDto>> GetProjectsForManagerAsync(int id, CancellationToken cancellationToken);
    Task<List<ProductApprovalSimpleDto>> GetProductApprovalsForManagerAsync(int id, CancellationToken cancellationToken);
    Task<List<ProductApprovalSimpleDto>> GetProductApprovalsForHolderAsync(int id, CancellationToken cancellationToken);
    Task<List<ProductApprovalSimpleDto>> GetProductApprovalsForHolderContactAsync(int id, CancellationToken cancellationToken);
}
