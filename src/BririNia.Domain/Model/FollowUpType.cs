/*
 * A type of follow-up with a required name and an optional code.
 */
namespace BririNia.Domain.Model;

public class FollowUpType
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string? Code { get; set; }
}
