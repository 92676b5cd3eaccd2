/*
 * Reads three lists tied to one employee id from the certification database context: approvals the
 * employee handles as approval officer, products whose approval belongs to a control project the
 * employee manages, and follow-ups assigned to the employee as officer. Each method filters, sorts
 * and projects into a DTO within one EF Core query, so display names are built by the query and
 * only the DTO fields are loaded. The methods share only the injected context and need no call
 * order.
 */
using BririNia.Application.Features.Employees;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.Employees;

public sealed class EmployeeRelationshipQuery : IEmployeeRelationshipQuery
{
    public EmployeeRelationshipQuery(CertContext dbContext)
    {
        _dbContext = dbContext;
    }


    /// <summary>
    /// Sorted by approval type code, then number. Name joins code, number and name with spaces;
    /// code "A", number 12 and name "Pump" give "A 12 Pump".
    /// </summary>
    public async Task<List<ProductApprovalForOfficerDto>> GetProductApprovalsForOfficerAsync(int id, CancellationToken cancellationToken = default)
    {
        return await _dbContext.ProductApprovals
            .Where(approval => approval.ApprovalOfficerId == id)
            .OrderBy(approval => approval.ApprovalType.Code)
            .ThenBy(approval => approval.Number)
            .Select(approval => new ProductApprovalForOfficerDto
            {
                Id = approval.Id,
                Name = $"{approval.ApprovalType.Code} {approval.Number} {approval.Name}",
                Status = approval.ApprovalStatus.Name,
                TypeAcronym = approval.ApprovalType.Code
            })
            .ToListAsync(cancellationToken);
    }



    public async Task<List<ProductForManagerDto>> GetProductsForManagerAsync(int id, CancellationToken cancellationToken = default)
    {
        return await _dbContext.Products
            .AsNoTracking()
            .Where(product => product.ProductApproval.ControlProject != null
                              && product.ProductApproval.ControlProject.ProjectManagerId == id)
            .OrderBy(product => product.ProductApproval.ApprovalType.Code)
            .ThenBy(product => product.ProductApproval.Number)
            .ThenBy(product => product.Name)
            .Select(product => new ProductForManagerDto
            {
                Id = product.Id,
                ApprovalId = product.ProductApprovalId,
                ApprovalName = $"{product.ProductApproval.ApprovalType.Code} {product.ProductApproval.Number} {product.ProductApproval.Name}",
                Name = product.Name
            })
            .ToListAsync(cancellationToken);
    }

    public async Task<List<FollowUpForOfficerDto>> GetFollowUpsForOfficerAsync(int id, CancellationToken cancellationToken = default)
    {
        return await _dbContext.FollowUps
            .AsNoTracking()
            .Where(followUp => followUp.OfficerId == id)
            .OrderByDescending(followUp => followUp.PlannedDate ?? followUp.ReportDate ?? followUp.DoneDate ?? DateTime.MinValue)
            .ThenBy(followUp => followUp.Product.Name)
            .Select(followUp => new FollowUpForOfficerDto
            {
                Id = followUp.Id,
                ProductId = followUp.ProductId,
                ProductName = followUp.Product.Name,
                ApprovalId = followUp.Product.ProductApprovalId,
                ApprovalName = $"{followUp.Product.ProductApproval.ApprovalType.Code} {followUp.Product.ProductApproval.Number} {followUp.Product.ProductApproval.Name}",
                TypeName = followUp.Type.Name,
                ResultName = followUp.Result != null ? followUp.Result.Name : null,
                ManufacturerName = followUp.Manufacturer != null ? followUp.Manufacturer.Name : null,
                PlannedDate = followUp.PlannedDate,
                DoneDate = followUp.DoneDate,
                ReportDate = followUp.ReportDate,
                Done = followUp.Done
            })
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Set once by the constructor and used by all three queries.
    /// </summary>
    private readonly CertContext _dbContext;
}
