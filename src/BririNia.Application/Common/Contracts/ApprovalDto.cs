/*
 * Carries one approval between layers. Most related records appear twice: as a nested DTO and as
 * its id, both nullable, so a caller can send the ids alone or read the loaded objects.
 * ApprovalTypeId and ApprovalStatusId are the exceptions, because they cannot be null. All dates
 * are nullable, and the three lists start empty rather than null.
 */
using BririNia.Application.Features.Companies;
using BririNia.Application.Features.ControlFees;
using BririNia.Application.Features.Employees;
using BririNia.Application.Features.Lookup;
using BririNia.Application.Features.Persons;
using BririNia.Application.Features.ProductApprovals;
using BririNia.Application.Features.Projects;
using BririNia.Domain.Utility;

namespace BririNia.Application.Common.Contracts;

public class ApprovalDto
{
    public int Id { get; set; }
    public string? Number { get; set; }
    public bool Accredited { get; set; }
    public string? Name { get; set; }
    public ApprovalTypeDto? ApprovalType { get; set; }
    /// <summary>
    /// The type id is the ApprovalTypeId value type from Domain.Utility, not an int like the other
    /// ids.
    /// </summary>
    public ApprovalTypeId ApprovalTypeId { get; set; }
    public CompanyDto? Issuer { get; set; }
    public int? IssuerId { get; set; }
    public HolderDto? Holder { get; set; }
    public int? HolderId { get; set; }
    public ProjectDto? InitialProject { get; set; }
    public int? InitialProjectId { get; set; }
    public ApprovalOfficerDto? ApprovalOfficer { get; set; }
    public int? ApprovalOfficerId { get; set; }
    public ApprovalStatusDto? ApprovalStatus { get; set; }
    /// <summary>
    /// Unlike the other reference ids this one is a non-nullable int, so a new object holds 0 until
    /// it is set.
    /// </summary>
    public int ApprovalStatusId { get; set; }
    public DateTime? StatusDate { get; set; }
    public string? StatusChangedBy { get; set; }
    public string? Description { get; set; }
    public DateTime? ApplicationDate { get; set; }
    public DateTime? IssuedDate { get; set; }
    public DateTime? RevisedDate { get; set; }
    public DateTime? ValidToDate { get; set; }
    public DateTime? RevokedDate { get; set; }
    public DateTime? RevocedDate { get; set; }
    public DateTime? RenewalSentDate { get; set; }
    public DateTime? RenewalRecvDate { get; set; }
    public HeadOfResearchSimpleDto? HeadOfResearch { get; set; }
    public int? HeadOfResearchId { get; set; }
    public string? HeadOfResearchComment { get; set; }
    public EmployeeDto? RevisionOfficer { get; set; }
    public int? RevisionOfficerId { get; set; }
    /// <summary>
    /// ApprovalFee is a decimal amount held apart from ApprovalFeeClass and ApprovalFeeId, which
    /// refer to a fee record.
    /// </summary>
    public decimal? ApprovalFee { get; set; }
    public ApprovalFeeDto? ApprovalFeeClass { get; set; }
    public int? ApprovalFeeId { get; set; }
    public string? Comment { get; set; }
    public string? StatusComment { get; set; }
    public string? EnName { get; set; }
    public string? EnDescription { get; set; }
    public string? Discriminator { get; set; }
    /// <summary>
    /// The duplicate and coverage lists are initialised to empty, so a reader can enumerate them
    /// without a null check.
    /// </summary>
    public List<ApprovalDuplicateDto> Duplicates { get; set; } = [];
    public List<ApprovalCoverageDto> CoveredCertificates { get; set; } = [];
    /// <summary>
    /// CoveredBy uses the same ApprovalCoverageDto type as CoveredCertificates.
    /// </summary>
    public List<ApprovalCoverageDto> CoveredBy { get; set; } = [];
}
