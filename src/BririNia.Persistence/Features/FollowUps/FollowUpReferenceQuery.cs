/*
 * Checks whether the product, type, manufacturer, officer and result ids in a follow-up request
 * exist and fit together, and also finds the default result id for the request's type. Each check
 * is its own database query, awaited one after another on the same context, and the results are
 * packed into one FollowUpReferenceState. An optional id that is null counts as valid without any
 * query.
 */
using BririNia.Application.Features.FollowUps;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.FollowUps;

public sealed class FollowUpReferenceQuery : IFollowUpReferenceQuery
{
	private readonly CertContext _dbContext;

	public FollowUpReferenceQuery(CertContext dbContext)
	{
		_dbContext = dbContext;
	}

	public async Task<FollowUpReferenceState> GetReferenceStateAsync(FollowUpReferenceRequest request, CancellationToken cancellationToken = default)
	{
		bool productExists = await _dbContext.Products
			.AnyAsync(product => product.Id == request.ProductId, cancellationToken);

		bool typeExists = await _dbContext.FollowUpTypes
			.AnyAsync(type => type.Id == request.TypeId, cancellationToken);

		// The || short-circuits, so a null ManufacturerId skips the query and yields true; the
		// next three checks follow the same pattern.
		bool manufacturerExists = !request.ManufacturerId.HasValue || await _dbContext.Companies
			.AnyAsync(company => company.Id == request.ManufacturerId.Value, cancellationToken);

		// True only if a ProductCompanies link pairs this manufacturer with this product, so an
		// unknown product makes this false whenever a manufacturer is given.
		bool manufacturerBelongsToProduct = !request.ManufacturerId.HasValue || await _dbContext.ProductCompanies
			.AnyAsync(link => link.ProductId == request.ProductId && link.CompanyId == request.ManufacturerId.Value, cancellationToken);

		bool officerExists = !request.OfficerId.HasValue || await _dbContext.Employees
			.AnyAsync(employee => employee.Id == request.OfficerId.Value, cancellationToken);

		// The result must belong to the requested type, not merely exist.
		bool resultMatchesType = !request.ResultId.HasValue || await _dbContext.FollowUpResults
			.AnyAsync(result => result.Id == request.ResultId.Value && result.TypeId == request.TypeId, cancellationToken);

		// Takes the type's result with an empty Name; projecting to int? makes FirstOrDefaultAsync
		// return null rather than 0 when there is none.
		int? defaultResultId = await _dbContext.FollowUpResults
			.AsNoTracking()
			.Where(result => result.TypeId == request.TypeId && result.Name == string.Empty)
			.Select(result => (int?)result.Id)
			.FirstOrDefaultAsync(cancellationToken);

		return new FollowUpReferenceState(
			productExists,
			manufacturerExists,
			manufacturerBelongsToProduct,
			typeExists,
			officerExists,
			resultMatchesType,
			defaultResultId);
	}
}
