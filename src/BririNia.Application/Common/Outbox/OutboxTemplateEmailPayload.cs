namespace BririNia.Application.Common.Outbox;

// A template e-mail of the outbox, which stores it as JSON.
public sealed record OutboxTemplateEmailPayload;
