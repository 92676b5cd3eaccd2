/*
 * A named follow-up frequency with integer Frequency and Interval values.
 */
namespace BririNia.Domain.Model;

public class FollowUpFrequency
{
    public int Id { get; set; }
    public string Name { get; set; }
    public int Frequency { get; set; }
    public int Interval { get; set; }
}
