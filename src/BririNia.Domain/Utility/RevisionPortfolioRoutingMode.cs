/*
 * Routing modes for the revision portfolio; Default is another name for Automatic, and both are
 * zero.
 */
namespace BririNia.Domain.Utility;

public enum RevisionPortfolioRoutingMode
{
    Automatic = 0,
    DirectAssigneesOnly,
    ExcludedFromPortfolio,
    Default = Automatic
}
