/*
 * Lists the published documents of one product approval, using the Documents feature's DTO.
 */
using BririNia.Application.Features.Documents;

namespace BririNia.Application.Features.ProductApprovals;

public interface IProductApprovalPublishedDocumentsQuery
{
    Task<List<PublishedDocumentDto>> GetPublishedDocumentsAsync(int productApprovalId, CancellationToken cancellationToken);
}
