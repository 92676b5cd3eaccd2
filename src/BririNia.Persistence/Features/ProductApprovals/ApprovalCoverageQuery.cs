/*
 * Reads the approval-coverage links that involve one approval and returns them as DTOs. Each DTO
 * carries the number and name of both linked records, read through navigation joins. The query
 * runs in the database through EF Core, and the projected DTOs are not change-tracked.
 */
using BririNia.Application.Features.ProductApprovals;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.ProductApprovals;

public sealed class ApprovalCoverageQuery(CertContext dbContext) : IApprovalCoverageQuery
{
    public Task<List<ApprovalCoverageDto>> GetCoveragesAsync(int approvalId, CancellationToken cancellationToken)
    {
        return dbContext.ApprovalCoverages
            .Where(c => c.CoveringApprovalId == approvalId || c.CoveredCertificateId == approvalId)
            .Select(c => new ApprovalCoverageDto
            {
                Id = c.Id,
                CoveringApprovalId = c.CoveringApprovalId,
                CoveringApprovalNumber = c.CoveringApproval.Number,
                CoveringApprovalName = c.CoveringApproval.Name,
                CoveredCertificateId = c.CoveredCertificateId,
                CoveredCertificateNumber = c.CoveredCertificate.Number,
                CoveredCertificateName = c.CoveredCertificate.Name,
                CreatedDate = c.CreatedDate,
                CreatedBy = c.CreatedBy,
                Comment = c.Comment,
                IsActive = c.IsActive
            })
            .ToListAsync(cancellationToken);
    }
}
