/*
 * An Approval subtype for products, adding a holder contact, inspection and control frequencies, a
 * control project, contract and certificate dates, revision and renewal data and portfolio routing
 * settings. Both frequencies are required ids pointing to FollowUpFrequency rows, while the
 * control project and the dates are optional.
 */
using BririNia.Domain.Utility;

namespace BririNia.Domain.Model;

public class ProductApproval : Approval
{
    public int? HolderContactId { get; set; }
    public Person? HolderContact { get; set; }

    public int InspectionFrequencyId { get; set; }
    public FollowUpFrequency InspectionFrequency { get; set; }

    public int ControlFrequencyId { get; set; }
    public FollowUpFrequency ControlFrequency { get; set; }

    public int? ControlProjectId { get; set; }
    public Project? ControlProject { get; set; }

    public DateTime? ArchievedDate { get; set; }
    public DateTime? CertificateExpirationDate { get; set; }
    public DateTime? ConfirmationSendtDate { get; set; }
    public DateTime? ContractReceivedDate { get; set; }
    public DateTime? ContractSentDate { get; set; }

    public bool? EnvironmentalDeclaration { get; set; }
    public string? ProductStandardComment { get; set; }

    public bool UnderRevision { get; set; }
    public RenewalIntent? RenewalIntent { get; set; }
    public string? RevisionPortfolioComment { get; set; }
    public RevisionPortfolioRoutingMode RevisionPortfolioRoutingMode { get; set; }
    public string? RevisionPortfolioRoutingReason { get; set; }
}
