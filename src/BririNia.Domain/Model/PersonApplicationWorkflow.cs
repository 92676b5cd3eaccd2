/*
 * Tracks the handling of a person application, keyed by the submission's id: stage, applicant and
 * employer details, invoice fields, intake notification state, migration review data and the
 * employees who made each decision. It owns its event history and command receipts. Billing
 * bundles the invoice fields into a record on each read, while the two flags below are computed
 * from stored ids and text.
 */
using BririNia.Domain.Utility;

namespace BririNia.Domain.Model;

public class PersonApplicationWorkflow
{
    public Guid ApplicationSubmissionId { get; set; }
    public ApplicationSubmission ApplicationSubmission { get; set; }

    public PersonApplicationStage Stage { get; set; }

    public string? HandledApplicationType { get; set; }
    public string? ApplicantName { get; set; }

    public string? EmployerName { get; set; }
    public string? EmployerOrganizationNumber { get; set; }

    public string? InvoiceTo { get; set; }
    public string? InvoiceAddress { get; set; }
    public string? InvoicePostalCode { get; set; }
    public string? InvoiceCity { get; set; }
    public string? InvoiceEmail { get; set; }
    public string? InvoiceReference { get; set; }

    public PersonApplicationIntakeNotificationState IntakeNotificationState { get; set; }
    public string? IntakeNotificationDetail { get; set; }

    public string? MigrationReviewReason { get; set; }
    public int? MigrationResolvedByEmployeeId { get; set; }

    public int? PaymentReceivedChangedByEmployeeId { get; set; }
    public int? ReadyForPublicationChangedByEmployeeId { get; set; }
    public int? ApprovedByEmployeeId { get; set; }
    public int? RejectedByEmployeeId { get; set; }
    public int? SentToPublicationByEmployeeId { get; set; }
    public int? PublicationConfirmedByEmployeeId { get; set; }

    public IList<PersonApplicationWorkflowEvent> Events { get; set; } = new List<PersonApplicationWorkflowEvent>();
    public IList<PersonApplicationCommandReceipt> CommandReceipts { get; set; } = new List<PersonApplicationCommandReceipt>();

    /// <summary>
    /// A new record is built on each read; since records compare by value, two reads with unchanged
    /// fields are equal.
    /// </summary>
    public PersonApplicationBilling Billing => new(
        InvoiceTo,
        InvoiceAddress,
        InvoicePostalCode,
        InvoiceCity,
        InvoiceEmail,
        InvoiceReference);

    /// <summary>
    /// True only when a non-blank reason is set and no resolving employee is recorded; setting
    /// MigrationResolvedByEmployeeId turns it off without clearing the reason.
    /// </summary>
    public bool RequiresMigrationReview =>
        !string.IsNullOrWhiteSpace(MigrationReviewReason) && MigrationResolvedByEmployeeId is null;

    /// <summary>
    /// Billing stays editable until either an approving or a rejecting employee id is set.
    /// </summary>
    public bool IsBillingEditable => ApprovedByEmployeeId is null && RejectedByEmployeeId is null;
}
