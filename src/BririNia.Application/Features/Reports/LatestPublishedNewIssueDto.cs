/*
 * A newly issued approval: id, number, holder name and issue date.
 */
namespace BririNia.Application.Features.Reports;

public class LatestPublishedNewIssueDto
{
    public int ApprovalId { get; set; }
    public string? Number { get; set; }
    public string? HolderName { get; set; }
    public DateTime IssuedDate { get; set; }
}
