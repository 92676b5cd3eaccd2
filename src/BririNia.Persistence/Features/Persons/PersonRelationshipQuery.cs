/*
 * Runs read-only Entity Framework queries that list what one person id is linked to. These are
 * projects the person manages, product approvals whose control project they manage, and approvals
 * where they are holder or holder contact. Each method filters on one key and sorts. It then
 * shapes rows into small DTOs inside the database query, so only those fields are fetched. All
 * methods share the injected context and use no change tracking.
 */
using BririNia.Application.Features.Persons;
using BririNia.Application.Features.ProductApprovals;
using BririNia.Application.Features.Projects;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.Persons;

public class PersonRelationshipQuery(CertContext dbContext) : IPersonRelationshipQuery
{
    /// <summary>
    /// A project's label joins its number and name, so a null name leaves just the number and a
    /// trailing space. ControlProject is true when any approval names this project as its control
    /// project, checked per row as a subquery.
    /// </summary>
    public async Task<List<ProjectSimpleDto>> GetProjectsForManagerAsync(int id, CancellationToken cancellationToken)
    {
        return await dbContext.Projects
            .AsNoTracking()
            .Where(p => p.ProjectManagerId == id)
            .OrderBy(m => m.Number)
            .Select(m => new ProjectSimpleDto
            {
                Id = m.Id,
                Name = m.Number + " " + (m.Name ?? ""),
                ControlProject = dbContext.ProductApprovals.Any(approval => approval.ControlProjectId == m.Id)
            })
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// The person is reached through the approval's control project, so approvals with no control
    /// project never match. Rows sort by approval type code, then number.
    /// </summary>
    public async Task<List<ProductApprovalSimpleDto>> GetProductApprovalsForManagerAsync(int id, CancellationToken cancellationToken)
    {
        return await dbContext.ProductApprovals
            .AsNoTracking()
            .Where(pa => pa.ControlProject != null && pa.ControlProject.ProjectManagerId == id)
            .OrderBy(pa => pa.ApprovalType.Code)
            .ThenBy(pa => pa.Number)
            .Select(pa => new ProductApprovalSimpleDto
            {
                Id = pa.Id,
                Name = pa.ApprovalType.Code + " " + pa.Number + " " + pa.Name,
                Status = pa.ApprovalStatus.Name
            })
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Same label and ordering as the manager query, but matched directly on HolderId.
    /// </summary>
    public async Task<List<ProductApprovalSimpleDto>> GetProductApprovalsForHolderAsync(int id, CancellationToken cancellationToken)
    {
        return await dbContext.ProductApprovals
            .AsNoTracking()
            .Where(pa => pa.HolderId == id)
            .OrderBy(pa => pa.ApprovalType.Code)
            .ThenBy(pa => pa.Number)
            .Select(pa => new ProductApprovalSimpleDto
            {
                Id = pa.Id,
                Name = pa.ApprovalType.Code + " " + pa.Number + " " + pa.Name,
                Status = pa.ApprovalStatus.Name
            })
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Same shape again, filtering on HolderContactId instead.
    /// </summary>
    public async Task<List<ProductApprovalSimpleDto>> GetProductApprovalsForHolderContactAsync(int id, CancellationToken cancellationToken)
    {
        return await dbContext.ProductApprovals
            .AsNoTracking()
            .Where(pa => pa.HolderContactId == id)
            .OrderBy(pa => pa.ApprovalType.Code)
            .ThenBy(pa => pa.Number)
            .Select(pa => new ProductApprovalSimpleDto
            {
                Id = pa.Id,
                Name = pa.ApprovalType.Code + " " + pa.Number + " " + pa.Name,
                Status = pa.ApprovalStatus.Name
            })
            .ToListAsync(cancellationToken);
    }
}
