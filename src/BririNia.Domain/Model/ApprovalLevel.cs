/*
 * A lookup row pairing an id with an optional level name.
 */
namespace BririNia.Domain.Model;

public class ApprovalLevel
{
    public int Id { get; set; }
    public string? Level { get; set; }
}
