/*
 * A project leader's id and name, as listed for a head of research.
 */
namespace BririNia.Application.Features.Dashboard;

public sealed class HeadOfResearchProjectLeaderRow
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
}
