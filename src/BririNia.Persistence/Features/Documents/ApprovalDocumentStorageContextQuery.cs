/*
 * Loads the approval id, number, holder id and holder name that document storage needs for one
 * approval, in a single projected database query.
 */
using BririNia.Application.Features.Documents;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.Documents;

public sealed class ApprovalDocumentStorageContextQuery : IApprovalDocumentStorageContextQuery
{
    private readonly CertContext _context;


    public ApprovalDocumentStorageContextQuery(CertContext context)
    {
        _context = context;
    }


    public Task<ApprovalDocumentStorageContext> GetAsync(
        int approvalId,
        CancellationToken cancellationToken)
    {
        // SingleAsync throws InvalidOperationException when no approval has this id. An approval
        // without a Holder yields a null holder name rather than failing the projection.
        return _context.ProductApprovals
            .Where(approval => approval.Id == approvalId)
            .Select(approval => new ApprovalDocumentStorageContext(
                approval.Id,
                approval.Number,
                approval.HolderId,
                approval.Holder == null ? null : approval.Holder.Name))
            .SingleAsync(cancellationToken);
    }
}
