/*
 * Stores one handled command on a person application workflow: type, operation id, request
 * fingerprint and an optional result identity.
 */
namespace BririNia.Domain.Model;

public class PersonApplicationCommandReceipt
{
    public int Id { get; set; }

    public Guid ApplicationSubmissionId { get; set; }
    public PersonApplicationWorkflow Workflow { get; set; }

    public string CommandType { get; set; }
    public string OperationId { get; set; }
    public string RequestFingerprint { get; set; }
    public string? ResultIdentity { get; set; }
}
