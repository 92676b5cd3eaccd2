/*
 * Persists product standards. It offers name checks for create and rename, a lookup of the domain
 * entity, an in-use check, and create, update and delete.
 */
using BririNia.Domain.Model;

namespace BririNia.Application.Features.ProductApprovals;

public interface IProductStandardRepository
{
    Task<bool> NameExistsAsync(string name, CancellationToken cancellationToken);
    /// <summary>
    /// Takes the standard's own id, so a name check during rename can leave that record out.
    /// </summary>
    Task<bool> NameExistsForOtherIdAsync(string name, int id, CancellationToken cancellationToken);
    Task<ProductStandard?> GetAsync(int id, CancellationToken cancellationToken);
    Task<bool> IsInUseAsync(int id, CancellationToken cancellationToken);
    Task<ProductStandardDto> CreateAsync(string name, CancellationToken cancellationToken);
    /// <summary>
    /// Update and delete take the entity returned by GetAsync, not an id, so a caller loads it
    /// first.
    /// </summary>
    Task<ProductStandardDto> UpdateAsync(ProductStandard productStandard, string name, CancellationToken cancellationToken);
    Task DeleteAsync(ProductStandard productStandard, CancellationToken cancellationToken);
}
