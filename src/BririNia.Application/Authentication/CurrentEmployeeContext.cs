namespace BririNia.Application.Authentication;

// The signed-in employee as the host resolves them: the id, and what of the revision portfolio their roles let them read.
public sealed record CurrentEmployeeContext
{
    public int EmployeeId { get; init; }
    public int? HeadOfResearchId { get; init; }
    public bool CanReadAllPortfolios { get; init; }
    public bool CanReadOwnResearchPortfolio { get; init; }
    public bool CanReadProjectLeaderPortfolio { get; init; }
}
