using BririNia.Application.Authentication;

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

    // The signed-in employee's access: a project leader reads the portfolio of their head of research.
    public static RevisionPortfolioAccess For(CurrentEmployeeContext userContext) => new()
    {
        EmployeeId = userContext.EmployeeId,
        ProjectLeaderHeadOfResearchId = userContext.HeadOfResearchId,
        CanReadAllPortfolios = userContext.CanReadAllPortfolios,
        CanReadOwnResearchPortfolio = userContext.CanReadOwnResearchPortfolio,
        CanReadProjectLeaderPortfolio = userContext.CanReadProjectLeaderPortfolio
    };
}
