namespace BririNia.Application.Features.ProductApprovals;

// What of the revision portfolio an employee may read; the default reads nothing.
public sealed record RevisionPortfolioAccess
{
    public int EmployeeId { get; init; }
    public int? ProjectLeaderHeadOfResearchId { get; init; }
    public bool CanReadAllPortfolios { get; init; }
    public bool CanReadOwnResearchPortfolio { get; init; }
    public bool CanReadProjectLeaderPortfolio { get; init; }

    public bool HasScopedPortfolioReadAccess => CanReadOwnResearchPortfolio || CanReadProjectLeaderPortfolio;
}
