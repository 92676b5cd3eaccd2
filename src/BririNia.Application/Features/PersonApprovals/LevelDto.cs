/*
 * A lookup row: an id and optional level text.
 */
namespace BririNia.Application.Features.PersonApprovals;

public class LevelDto
{
    public int Id { get; set; }
    public string? Level { get; set; }
}
