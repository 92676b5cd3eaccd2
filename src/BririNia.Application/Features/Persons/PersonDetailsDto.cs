/*
 * Detail view of a person. Besides contact fields, it holds the person's company links, the
 * approvals where the person is approval officer and the product approvals where they are contact.
 * Every list starts empty rather than null.
 */
using BririNia.Application.Common.Contracts;
using BririNia.Application.Features.Companies;
using BririNia.Application.Features.ProductApprovals;

namespace BririNia.Application.Features.Persons;

public class PersonDetailsDto
{
    public int Id { get; set; }
    /// <summary>
    /// CompanyId and Company describe a single company, while the Companies and Organisations lists
    /// below can hold several.
    /// </summary>
    public int? CompanyId { get; set; }
    public CompanyDto? Company { get; set; }
    /// <summary>
    /// Companies holds full CompanyDto entries, while Organisations holds only link id and company
    /// name pairs.
    /// </summary>
    public List<CompanyDto> Companies { get; set; } = [];
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
    public string? Titles { get; set; }
    public List<PersonOrganisationDto> Organisations { get; set; } = [];
    public string? Phone { get; set; }
    public string? Mobile { get; set; }
    public string? Email { get; set; }
    public string? PrivateEmail { get; set; }
    public string? Comment { get; set; }
    public string? Discriminator { get; set; }
    public string? Name { get; set; }
    public bool LogonAccess { get; set; }
    public List<ApprovalDto> ApprovalOfficerForApprovals { get; set; } = [];
    public List<ProductApprovalDto> ContactForProductApprovals { get; set; } = [];
}

// A company link of the person: the link's id and the company's name.
public sealed record PersonOrganisationDto(int Id, string? Name);
