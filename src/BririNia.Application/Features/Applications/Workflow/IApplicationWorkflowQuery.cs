/*
 * Declares the read that turns a queue query and the actor reading it into one page of workflow
 * queue results.
 */
namespace BririNia.Application.Features.Applications.Workflow;

public interface IApplicationWorkflowQuery
{
    Task<ApplicationWorkflowQueueResult> GetQueueAsync(
        ApplicationWorkflowQueueQuery query,
        ApplicationWorkflowQueueActor actor,
        CancellationToken cancellationToken = default);
}
