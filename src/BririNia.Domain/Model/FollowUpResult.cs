/*
 * A named follow-up result, tied to a follow-up type by TypeId.
 */
namespace BririNia.Domain.Model;

public class FollowUpResult
{
    public int Id { get; set; }

    public int TypeId { get; set; }

    public string Name { get; set; }
}
