/*
 * Lists the documents attached to one approval as DocumentListDto rows, reading them through the
 * injected CertContext. An approval with no documents gives an empty list.
 */
using BririNia.Application.Features.Documents;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.Documents;

public sealed class ApprovalDocumentListQuery : IApprovalDocumentListQuery
{
    private readonly CertContext _context;


    public ApprovalDocumentListQuery(CertContext context)
    {
        _context = context;
    }


    public Task<List<DocumentListDto>> GetAsync(int approvalId, CancellationToken cancellationToken)
    {
        // The Select projection is translated to SQL, so only the listed columns and the language
        // code are read. This query does not fetch FileData.
        return _context.ApprovalDocuments
            .Where(document => document.ApprovalId == approvalId)
            .Select(document => new DocumentListDto
            {
                Id = document.Id,
                FileName = document.FileName,
                FileType = document.FileType,
                FileDate = document.FileDate,
                Language = document.Language.Code
            })
            .ToListAsync(cancellationToken);
    }
}
