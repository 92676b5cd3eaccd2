/*
 * One entry in a person application's history, with optional actor and comment, a time and the
 * field changes it made.
 */
namespace BririNia.Domain.Model;

public class PersonApplicationWorkflowEvent
{
    public int Id { get; set; }

    public Guid ApplicationSubmissionId { get; set; }
    public PersonApplicationWorkflow Workflow { get; set; }

    public int? ActorEmployeeId { get; set; }
    public Employee? ActorEmployee { get; set; }

    public string? Comment { get; set; }

    public DateTime CreatedAt { get; set; }

    public IList<PersonApplicationWorkflowEventChange> Changes { get; set; } = new List<PersonApplicationWorkflowEventChange>();
}
