/*
 * A lookup row that pairs a named frequency with integer Frequency and Interval values.
 */
namespace BririNia.Application.Features.FollowUps;

public class FollowUpFrequencyDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public int Frequency { get; set; }
    public int Interval { get; set; }
}
