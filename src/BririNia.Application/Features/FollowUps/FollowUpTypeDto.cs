/*
 * A follow-up type with its results. This list and FollowUpResultDto.Type link the two types in
 * both directions.
 */
namespace BririNia.Application.Features.FollowUps;

public class FollowUpTypeDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Code { get; set; }
    public List<FollowUpResultDto> FollowUpResults { get; set; } = [];
}
