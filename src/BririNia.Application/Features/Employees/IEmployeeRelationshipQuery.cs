/*
 * Lists what an employee is linked to: approvals and follow-ups as officer, and products as
 * manager. Each call takes the employee id.
 */
namespace BririNia.Application.Features.Employees;

public interface IEmployeeRelationshipQuery
{
    Task<List<ProductApprovalForOfficerDto>> GetProductApprovalsForOfficerAsync(int id, CancellationToken cancellationToken = default);
    Task<List<ProductForManagerDto>> GetProductsForManagerAsync(int id, CancellationToken cancellationToken = default);
    Task<List<FollowUpForOfficerDto>> GetFollowUpsForOfficerAsync(int id, CancellationToken cancellationToken = default);
}
