/*
 * Links one submission to one product group through the pair of ids.
 */
namespace BririNia.Domain.Model;

public class ApplicationSubmissionProductGroup
{
    public Guid ApplicationSubmissionId { get; set; }

    public int ProductGroupId { get; set; }
    public ProductGroup ProductGroup { get; set; }
}
