/*
 * Pairs one submission with one ReminderKey string under its own integer id.
 */
namespace BririNia.Domain.Model;

public class ApplicationWorkflowReminderDedupe
{
    public int Id { get; set; }

    public Guid ApplicationSubmissionId { get; set; }
    public ApplicationSubmission ApplicationSubmission { get; set; }

    public string ReminderKey { get; set; }
}
