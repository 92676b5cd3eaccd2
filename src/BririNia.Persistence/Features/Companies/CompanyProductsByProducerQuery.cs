/*
 * Lists one company's linked products, ordered by name, with each product's approval shown as its
 * type code and number.
 */
using BririNia.Application.Features.Companies;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.Companies;

public sealed class CompanyProductsByProducerQuery: ICompanyProductsByProducerQuery
{
	private readonly Model.CertContext _dbContext;

	public CompanyProductsByProducerQuery(Model.CertContext dbContext)
	{
		_dbContext = dbContext;
	}

	public async Task<List<ProductForProducerDto>> GetProductsByProducerAsync(int companyId, CancellationToken cancellationToken = default)
	{
		// An Any subquery rather than a join returns each product once even if it is linked to the
		// company several times; a company with no links yields an empty list.
		return await _dbContext.Products
			.Where(p => _dbContext.ProductCompanies.Any(m => m.ProductId == p.Id && m.CompanyId == companyId))
			.OrderBy(p => p.Name)
			.Select(p => new ProductForProducerDto
			{
				Id = p.Id,
				Name = p.Name ?? "",
				ApprovalId = p.ProductApprovalId,
				ApprovalName = p.ProductApproval.ApprovalType.Code + " " + p.ProductApproval.Number
			})
			.ToListAsync(cancellationToken);
	}
}
