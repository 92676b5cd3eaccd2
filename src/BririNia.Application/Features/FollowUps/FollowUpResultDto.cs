/*
 * A result option of a follow-up type. Type may be null while TypeId still holds the type's id.
 */
namespace BririNia.Application.Features.FollowUps;

public class FollowUpResultDto
{
    public int Id { get; set; }
    public FollowUpTypeDto? Type { get; set; }
    public int TypeId { get; set; }
    public string Name { get; set; } = string.Empty;
}
