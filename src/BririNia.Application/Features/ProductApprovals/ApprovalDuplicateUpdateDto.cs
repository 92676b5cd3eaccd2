/*
 * Updates a duplicate link by id; it carries only the comment.
 */
namespace BririNia.Application.Features.ProductApprovals;

public class ApprovalDuplicateUpdateDto
{
    public int Id { get; set; }
    public string? Comment { get; set; }
}
