namespace BririNia.Application.Common.Outbox;

// The first commit names this payload but none of its members; the outbox stores it as JSON.
public sealed record OutboxTemplateEmailPayload;
