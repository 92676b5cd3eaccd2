/*
 * Wraps a RevisionPortfolioAccess as the scope passed to portfolio list queries.
 */
namespace BririNia.Application.Features.ProductApprovals;

public sealed record RevisionPortfolioQueryScope(RevisionPortfolioAccess Access);
