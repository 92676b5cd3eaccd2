/*
 * Lists the documents attached to one approval as display DTOs, read without change tracking since
 * nothing is modified. Null file name, file type and language become empty strings, so the DTO
 * never carries null text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BririNia.Application.Features.Documents;
using BririNia.Application.Features.ProductApprovals;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.ProductApprovals;

public sealed class ProductApprovalPublishedDocumentsQuery : IProductApprovalPublishedDocumentsQuery
{
    private readonly CertContext _dbContext;

    public ProductApprovalPublishedDocumentsQuery(CertContext dbContext)
    {
        _dbContext = dbContext;
    }

    /// <summary>
    /// The language code is read through a navigation inside the projection, which EF Core
    /// translates into a join, so no Include is needed. A document without a language gets an empty
    /// code, and an approval with no documents gives an empty list.
    /// </summary>
    public Task<List<PublishedDocumentDto>> GetPublishedDocumentsAsync(int productApprovalId, CancellationToken cancellationToken)
    {
        return _dbContext.ApprovalDocuments
            .AsNoTracking()
            .Where(document => document.ApprovalId == productApprovalId)
            .Select(document => new PublishedDocumentDto
            {
                Id = document.Id,
                FileName = document.FileName ?? string.Empty,
                FileType = document.FileType ?? string.Empty,
                FileDate = document.FileDate,
                Language = document.Language != null ? document.Language.Code : string.Empty
            })
            .ToListAsync(cancellationToken);
    }
}
