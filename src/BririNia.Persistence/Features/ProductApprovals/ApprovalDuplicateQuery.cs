/*
 * Reads the duplicate links that involve one approval and returns them as DTOs. Each DTO carries
 * the number and name of both the main and the duplicate record, read through navigation joins.
 * The query runs in the database, and the DTOs are not change-tracked.
 */
using BririNia.Application.Features.ProductApprovals;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.ProductApprovals;

public sealed class ApprovalDuplicateQuery(CertContext dbContext) : IApprovalDuplicateQuery
{
    public Task<List<ApprovalDuplicateDto>> GetDuplicatesAsync(int approvalId, CancellationToken cancellationToken)
    {
        // The id is matched on both the main and the duplicate side, so a link is found in either
        // role; no matches give an empty list.
        return dbContext.ApprovalDuplicates
            .Where(d => d.MainCertificateId == approvalId || d.DuplicateCertificateId == approvalId)
            .Select(d => new ApprovalDuplicateDto
            {
                Id = d.Id,
                MainCertificateId = d.MainCertificateId,
                MainCertificateNumber = d.MainCertificate.Number,
                MainCertificateName = d.MainCertificate.Name,
                DuplicateCertificateId = d.DuplicateCertificateId,
                DuplicateCertificateNumber = d.DuplicateCertificate.Number,
                DuplicateCertificateName = d.DuplicateCertificate.Name,
                CreatedDate = d.CreatedDate,
                CreatedBy = d.CreatedBy,
                Comment = d.Comment
            })
            .ToListAsync(cancellationToken);
    }
}
