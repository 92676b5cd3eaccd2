/*
 * Records one entry in a submission's history with optional actor and comment, a time and the
 * employees it is addressed to; CompleteHandoff adds one with no recipients.
 */
namespace BririNia.Domain.Model;

public class ApplicationSubmissionWorkflowEvent
{
    public int Id { get; set; }

    public Guid ApplicationSubmissionId { get; set; }
    public ApplicationSubmission ApplicationSubmission { get; set; }

    public int? ActorEmployeeId { get; set; }
    public Employee? ActorEmployee { get; set; }

    public string? Comment { get; set; }

    public DateTime CreatedAt { get; set; }

    public IList<ApplicationSubmissionWorkflowEventRecipient> Recipients { get; set; } = new List<ApplicationSubmissionWorkflowEventRecipient>();
}
