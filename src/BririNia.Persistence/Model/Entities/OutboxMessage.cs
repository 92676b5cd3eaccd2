/*
 * An outbox row that holds a typed JSON message along with its attempt count, next attempt time,
 * processed time and last error.
 */
namespace BririNia.Persistence.Model.Entities;

public class OutboxMessage
{
    public long Id { get; set; }
    public string Type { get; set; } // fully-qualified message name
    public string Payload { get; set; } // JSON-serialized message
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public int Attempts { get; set; } = 0;
    public DateTime? NextAttemptAt { get; set; }
    public DateTime? ProcessedAt { get; set; }
    public string? Error { get; set; }
}
