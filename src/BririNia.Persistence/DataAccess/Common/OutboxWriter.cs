/*
 * Stages outbox messages on the shared context and writes them with a separate save, so they
 * persist in the same unit of work as other pending changes. Each message holds a type tag, a JSON
 * payload and a UTC creation time from the injected clock.
 */
using BririNia.Application.Common.Outbox;
using BririNia.Persistence.Model;
using BririNia.Persistence.Model.Entities;
using System.Text.Json;

namespace BririNia.Persistence.DataAccess.Common;

public class OutboxWriter : IOutboxWriter
{
    private readonly CertContext _context;
    private readonly TimeProvider _timeProvider;

    public OutboxWriter(CertContext context, TimeProvider? timeProvider = null)
    {
        this._context = context;
        this._timeProvider = timeProvider ?? TimeProvider.System;
    }

    public void EnqueueTemplateEmail(OutboxTemplateEmailPayload email)
    {
        this.Stage("template-email", email);
    }

    /// <summary>
    /// This saves every change the context tracks, not only staged messages.
    /// </summary>
    public Task SaveStagedAsync(CancellationToken cancellationToken = default)
    {
        return this._context.SaveChangesAsync(cancellationToken);
    }

    private void Stage<T>(string type, T payload)
    {
        this._context.OutboxMessages.Add(new OutboxMessage
        {
            Type = type,
            Payload = JsonSerializer.Serialize(payload),
            CreatedAt = this._timeProvider.GetUtcNow().UtcDateTime
        });
    }
}
