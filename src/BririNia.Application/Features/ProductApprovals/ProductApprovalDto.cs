/*
 * Product approval details extending ApprovalDto with dates, control and inspection frequencies,
 * control project, holder contact and revision state. It also carries the related product groups,
 * products, standards and CPR groups.
 */
using BririNia.Application.Common.Contracts;
using BririNia.Application.Features.FollowUps;
using BririNia.Application.Features.Persons;
using BririNia.Domain.Utility;

namespace BririNia.Application.Features.ProductApprovals;

public class ProductApprovalDto : ApprovalDto
{
    public DateTime? ArchievedDate { get; set; }
    public DateTime? CertificateExpirationDate { get; set; }
    public DateTime? ConfirmationSentDate { get; set; }
    public DateTime? ContractReceivedDate { get; set; }
    public DateTime? ContractSentDate { get; set; }
    public DateTime? CorrectedDate { get; set; }
    /// <summary>
    /// The frequencies and the control project come as an id plus an optional nested DTO; the
    /// frequency ids are required, while the control project and holder contact ids are nullable.
    /// </summary>
    public int ControlFrequencyId { get; set; }
    public FollowUpFrequencyDto? ControlFrequency { get; set; }
    public int? ControlProjectId { get; set; }
    public ControlProjectDto? ControlProject { get; set; }
    public bool? EnvironmentalDeclaration { get; set; }
    public int? HolderContactId { get; set; }
    public HolderContactSimpleDto? HolderContact { get; set; }
    public int InspectionFrequencyId { get; set; }
    public FollowUpFrequencyDto? InspectionFrequency { get; set; }
    /// <summary>
    /// Defaults to an empty string, not null.
    /// </summary>
    public string ProductStandardComment { get; set; } = string.Empty;
    public bool UnderRevision { get; set; }
    public RenewalIntent? RenewalIntent { get; set; }
    public string? RevisionPortfolioComment { get; set; }
    public List<ProductGroupDto> ProductGroups { get; set; } = [];
    public List<ProductDto> Products { get; set; } = [];
    public List<ProductStandardDto> ProductStandards { get; set; } = [];
    public List<CprGroupDto> CprGroups { get; set; } = [];
    /// <summary>
    /// Unlike the lists above, which start empty, Nobbs, Gtins and Nrfs are nullable. Each has its
    /// own count field, so a count can be set while its list stays null.
    /// </summary>
    public List<NobbDto>? Nobbs { get; set; }
    public List<GtinDto>? Gtins { get; set; }
    public List<NrfDto>? Nrfs { get; set; }
    public int NobbCount { get; set; }
    public int GtinCount { get; set; }
    public int NrfCount { get; set; }
}
