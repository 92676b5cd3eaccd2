/*
 * Records one field's change within an event as its name with old and new values as text.
 */
namespace BririNia.Domain.Model;

public class PersonApplicationWorkflowEventChange
{
    public int Id { get; set; }

    public int EventId { get; set; }
    public PersonApplicationWorkflowEvent Event { get; set; }

    public string Field { get; set; }
    public string? OldValue { get; set; }
    public string? NewValue { get; set; }
}
