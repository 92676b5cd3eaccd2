/*
 * Updates a coverage link by id; it carries only the comment and the active flag.
 */
namespace BririNia.Application.Features.ProductApprovals;

public class ApprovalCoverageUpdateDto
{
    public int Id { get; set; }
    public string? Comment { get; set; }
    public bool IsActive { get; set; }
}
