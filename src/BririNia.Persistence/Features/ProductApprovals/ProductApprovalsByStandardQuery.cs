/*
 * Reads, without change tracking, every link row tying product approvals to one product standard
 * and returns each as a DTO holding both ids. The injected context is kept for the instance's
 * lifetime, and its single query runs when the returned task is awaited.
 */
using BririNia.Application.Features.ProductApprovals;
using BririNia.Domain.Model;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.ProductApprovals
{
    /// <summary>
    /// The product approvals by standard query.
    /// </summary>
    public sealed class ProductApprovalsByStandardQuery : IProductApprovalsByStandardQuery
    {
        private readonly CertContext _dbContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProductApprovalsByStandardQuery"/> class.
        /// </summary>
        /// <param name="dbContext">The db context.</param>
        public ProductApprovalsByStandardQuery(CertContext dbContext)
        {
            _dbContext = dbContext;
        }

        public Task<List<ProductApprovalProductStandardDto>> GetProductApprovalsByStandardAsync(int productStandardId, CancellationToken cancellationToken)
        {
            // EF Core translates the filter and projection into one SQL query, so only the two id
            // columns are read. An id with no links yields an empty list rather than null.
            return _dbContext.ProductApprovalProductStandards
                .AsNoTracking()
                .Where(link => link.ProductStandardId == productStandardId)
                .Select(link => new ProductApprovalProductStandardDto
                {
                    ProductApprovalId = link.ProductApprovalId,
                    ProductStandardId = link.ProductStandardId
                })
                .ToListAsync(cancellationToken);
        }
    }
}
