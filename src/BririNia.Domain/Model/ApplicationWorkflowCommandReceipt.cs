/*
 * Stores one handled command on an internal workflow: its type, operation id, request fingerprint,
 * result identity and when it was stored.
 */
namespace BririNia.Domain.Model;

public class ApplicationWorkflowCommandReceipt
{
    public int Id { get; set; }

    public Guid ApplicationSubmissionId { get; set; }
    public ApplicationInternalWorkflow Workflow { get; set; }

    public string CommandType { get; set; }
    public string OperationId { get; set; }
    public string RequestFingerprint { get; set; }
    public string ResultIdentity { get; set; }

    public DateTime CreatedAt { get; set; }
}
