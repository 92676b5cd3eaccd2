/*
 * Converts between person entities, their company links and approvals, and the person DTOs used
 * for reading, creating and updating. Both read mappers sort a person's company links by link Id
 * and treat the first as the primary link, so the same person always gets the same primary company
 * whatever order the links arrive in. Nested companies and approvals are mapped flat, with their
 * own collections left empty. ToPerson builds a new entity from a create DTO, while UpdatePerson
 * writes onto an entity the caller already holds.
 */
using System.Linq;
using BririNia.Application.Common.Contracts;
using BririNia.Application.Features.Addresses;
using BririNia.Application.Features.Companies;
using BririNia.Application.Features.Persons;
using BririNia.Application.Features.ProductApprovals;
using BririNia.Domain.Model;

namespace BririNia.Persistence.Features.Persons;

public static class PersonMapper
{
    /// <summary>
    /// The optional link and approval sequences may be null; each then becomes an empty list, so
    /// callers never see null collections. For example, links with Ids 7 and 3 sort to [3, 7], and
    /// CompanyId comes from link 3; with no links CompanyId is null. Fax and PrefPhone turn null
    /// into an empty string, while the other text fields pass through unchanged.
    /// </summary>
    public static PersonDto ToPersonDto(Person person, IEnumerable<CompanyPerson>? companyLinks = null, IEnumerable<Approval>? approvalOfficerForApprovals = null, IEnumerable<ProductApproval>? contactForProductApprovals = null)
    {
        var orderedCompanyLinks = companyLinks?.OrderBy(cfc => cfc.Id).ToList() ?? [];
        var primaryCompanyLink = orderedCompanyLinks.FirstOrDefault();

        return new PersonDto
        {
            Id = person.Id,
            CompanyId = primaryCompanyLink?.CompanyId,
            FirstName = person.FirstName,
            LastName = person.LastName,
            Phone = person.Phone,
            PublishPhone = person.PublishPhone,
            Mobile = person.Mobile,
            PublishMobile = person.PublishMobile,
            Fax = person.Fax ?? string.Empty,
            Email = person.Email,
            PublishEmail = person.PublishEmail,
            Comment = person.Comment,
            Discriminator = person.Discriminator,
            Name = person.Name,
            PrefPhone = person.PrefPhone ?? string.Empty,
            LogonAccess = person.LogonAccess,
            ApprovalOfficerForApprovals = approvalOfficerForApprovals?.Select(ToApprovalDto).ToList() ?? [],
            ContactForProductApprovals = contactForProductApprovals?.Select(ToProductApprovalDto).ToList() ?? []
        };
    }

    /// <summary>
    /// Unlike ToPersonDto, the approval lists are always empty here, and the primary company is
    /// also mapped as a full CompanyDto.
    /// </summary>
    public static PersonDetailsDto ToPersonDetailsDto(Person person, IEnumerable<CompanyPerson>? companyLinks = null)
    {
        var orderedCompanyLinks = companyLinks?.OrderBy(cfc => cfc.Id).ToList() ?? [];
        var primaryCompanyLink = orderedCompanyLinks.FirstOrDefault();

        return new PersonDetailsDto
        {
            Id = person.Id,
            CompanyId = primaryCompanyLink?.CompanyId,
            Company = primaryCompanyLink?.Company is null ? null : ToCompanyDto(primaryCompanyLink.Company),
            Companies = orderedCompanyLinks
                .Where(cfc => cfc.Company is not null)
                .Select(cfc => ToCompanyDto(cfc.Company!))
                .ToList(),
            FirstName = person.FirstName,
            LastName = person.LastName,
            Titles = person.Title,
            Organisations = orderedCompanyLinks.Select(cfc => new PersonOrganisationDto(cfc.Id, cfc.Company?.Name)).ToList(),
            Phone = person.Phone,
            Mobile = person.Mobile,
            Email = person.Email,
            PrivateEmail = person.PrivateEmail,
            Comment = person.Comment,
            Discriminator = person.Discriminator,
            Name = person.Name,
            LogonAccess = person.LogonAccess,
            ApprovalOfficerForApprovals = [],
            ContactForProductApprovals = []
        };
    }

    /// <summary>
    /// Only the fields listed here are copied from the DTO; every other property keeps the entity's
    /// default value.
    /// </summary>
    public static Person ToPerson(PersonCreateDto personDto)
    {
        return new Person
        {
            FirstName = personDto.FirstName,
            LastName = personDto.LastName,
            Phone = personDto.Phone,
            Email = personDto.Email,
            PrivateEmail = personDto.PrivateEmail,
            Comment = personDto.Comment,
            LogonAccess = personDto.LogonAccess
        };
    }

    /// <summary>
    /// Each listed field is overwritten, null values included, so this is a full replace of these
    /// fields rather than a partial patch; other fields on target are left as they were.
    /// </summary>
    public static void UpdatePerson(PersonUpdateDto source, Person target)
    {
        target.FirstName = source.FirstName;
        target.LastName = source.LastName;
        target.Phone = source.Phone;
        target.Mobile = source.Mobile;
        target.Email = source.Email;
        target.PrivateEmail = source.PrivateEmail;
        target.Comment = source.Comment;
        target.LogonAccess = source.LogonAccess;
    }

    /// <summary>
    /// Parent stays null and the child collections stay empty, so mapping a company never walks
    /// into its parent, contacts or approvals.
    /// </summary>
    private static CompanyDto ToCompanyDto(Company company)
    {
        return new CompanyDto
        {
            Id = company.Id,
            Parent = null,
            ParentId = company.ParentId,
            CustomerNumber = company.CustomerNumber,
            OrgNumber = company.OrgNumber,
            Name = company.Name,
            Addresses = [],
            Phone = company.Phone,
            Fax = company.Fax,
            Email = company.Email,
            HomePage = company.HomePage,
            Enterprise = company.Enterprise,
            IsActive = company.IsActive,
            Contacts = [],
            Approvals = [],
            Products = [],
            Comment = company.Comment
        };
    }

    /// <summary>
    /// The collection properties are set before MapApproval runs; MapApproval only fills the shared
    /// base fields, so a ProductApprovalDto can be built through the same path as a plain
    /// ApprovalDto.
    /// </summary>
    private static ProductApprovalDto ToProductApprovalDto(ProductApproval approval)
    {
        var dto = new ProductApprovalDto
        {
            ProductGroups = [],
            Products = [],
            ProductStandards = []
        };

        MapApproval(approval, dto);
        return dto;
    }

    private static ApprovalDto ToApprovalDto(Approval approval)
    {
        var dto = new ApprovalDto();
        MapApproval(approval, dto);
        return dto;
    }

    /// <summary>
    /// Shared by both approval DTO types, so the base fields are mapped in one place; the three
    /// related lists are always reset to empty rather than mapped.
    /// </summary>
    private static void MapApproval(Approval approval, ApprovalDto target)
    {
        target.Id = approval.Id;
        target.Number = approval.Number;
        target.Accredited = approval.Accredited;
        target.Name = approval.Name;
        target.ApprovalTypeId = approval.ApprovalTypeId;
        target.ApprovalStatusId = approval.ApprovalStatusId;
        target.ValidToDate = approval.ValidToDate;
        target.Discriminator = approval.Discriminator;
        target.Duplicates = [];
        target.CoveredCertificates = [];
        target.CoveredBy = [];
    }
}
