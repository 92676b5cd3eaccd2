/*
 * Lists the products a company produces, each with its approval's id and name.
 */
namespace BririNia.Application.Features.Companies;

public interface ICompanyProductsByProducerQuery
{
    Task<List<ProductForProducerDto>> GetProductsByProducerAsync(int companyId, CancellationToken cancellationToken = default);
}
