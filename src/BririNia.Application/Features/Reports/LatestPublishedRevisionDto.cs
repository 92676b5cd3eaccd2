/*
 * A published revision: its own id, its approval's id and type, number, holder and revision date.
 */
namespace BririNia.Application.Features.Reports;

public class LatestPublishedRevisionDto
{
    public int Id { get; set; }
    public string? Number { get; set; }
    public string? HolderName { get; set; }
    public DateTime RevisedDate { get; set; }
    public int ApprovalId { get; set; }
    public string? ApprovalType { get; set; }
}
