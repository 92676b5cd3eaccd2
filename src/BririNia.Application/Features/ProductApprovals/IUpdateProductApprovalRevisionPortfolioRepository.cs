/*
 * Supports a revision portfolio update. It loads facts for the given approvals and requested
 * project leaders under an access, loads tracked approval entities keyed by id, and checks whether
 * a date can be stored. It also saves changes and reloads the updated rows as list DTOs.
 */
using BririNia.Domain.Model;

namespace BririNia.Application.Features.ProductApprovals;

public interface IUpdateProductApprovalRevisionPortfolioRepository
{
    Task<UpdateProductApprovalRevisionPortfolioFacts> LoadFactsAsync(
        IReadOnlyCollection<int> approvalIds,
        IReadOnlyCollection<int> requestedProjectLeaderIds,
        RevisionPortfolioAccess access,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyDictionary<int, ProductApproval>> LoadTrackedApprovalsAsync(IReadOnlyCollection<int> approvalIds, CancellationToken cancellationToken = default);

    /// <summary>
    /// Synchronous check on a single DateTime value, separate from the async loads.
    /// </summary>
    bool CanStoreDate(DateTime value);

    Task SaveChangesAsync(CancellationToken cancellationToken = default);

    Task<List<ProductApprovalRevisionPortfolioListDto>> LoadUpdatedRowsAsync(IReadOnlyCollection<int> approvalIds, CancellationToken cancellationToken = default);
}
