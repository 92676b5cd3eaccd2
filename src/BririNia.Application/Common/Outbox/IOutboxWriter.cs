/*
 * Stages template e-mails, then writes the staged ones when SaveStagedAsync runs.
 */
namespace BririNia.Application.Common.Outbox;

public interface IOutboxWriter
{
    void EnqueueTemplateEmail(OutboxTemplateEmailPayload email);

    Task SaveStagedAsync(CancellationToken cancellationToken = default);
}
