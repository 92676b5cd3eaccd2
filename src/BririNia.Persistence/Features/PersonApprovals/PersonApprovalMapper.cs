/*
 * Converts person approvals between domain entities and DTOs in both directions. Reads go through
 * ToPersonApprovalDto, which fills the person-specific fields itself and then calls MapApproval
 * for the fields shared by every approval kind, building small, shallow DTOs for related
 * companies, employees, projects and lookups. Writes either build new PersonApproval and
 * CertifiedPerson entities from create or update DTOs, or copy an update DTO onto entities that
 * already exist. The approval's Name is always derived from the person's first and last names, and
 * text birth dates are parsed into nullable dates, strictly on create and leniently on update.
 */
using BririNia.Application.Common.Contracts;
using BririNia.Application.Features.Lookup;
using BririNia.Application.Features.PersonApprovals;
using BririNia.Application.Features.Projects;
using BririNia.Domain.Model;
using BririNia.Domain.Utility;
using BririNia.Persistence.Features.ControlFees;
using BririNia.Application.Features.ControlFees;
using BririNia.Application.Features.Companies;
using BririNia.Application.Features.Employees;
using BririNia.Application.Features.Persons;
using BririNia.Application.Features.ProductApprovals;
using BririNia.Application.Features.Addresses;

namespace BririNia.Persistence.Features.PersonApprovals;

/// <summary>
/// Stateless static mapper. Every method only reads its arguments and returns new objects or writes
/// the given target, so calls can happen in any order.
/// </summary>
public static class PersonApprovalMapper
{
    /// <summary>
    /// The approval's CertifiedPerson must be non-null, because it is mapped without a null check.
    /// Company links and scopes are optional extras. Without links the person gets no CompanyId, no
    /// Company and an empty ContactForCompanies. Without scopes, PersonApprovalScopes is an empty
    /// list rather than null.
    /// </summary>
    public static PersonApprovalDto ToPersonApprovalDto(
        BririNia.Domain.Model.PersonApproval approval,
        IEnumerable<CompanyPerson>? certifiedPersonCompanyLinks = null,
        IEnumerable<PersonApprovalScope>? personApprovalScopes = null)
    {
        var dto = new PersonApprovalDto
        {
            CertifiedPersonId = approval.CertifiedPersonId,
            CertifiedPerson = ToCertifiedPersonDto(approval.CertifiedPerson, certifiedPersonCompanyLinks),
            EmployerId = approval.EmployerId,
            Employer = approval.Employer != null ? ToCompanyDto(approval.Employer) : null,
            StandardId = approval.StandardId,
            Standard = approval.Standard != null ? ToStandardDto(approval.Standard) : null,
            LevelId = approval.LevelId,
            Level = approval.Level != null ? ToLevelDto(approval.Level) : null,
            PersonApprovalScopes = personApprovalScopes?.Select(ToPersonApprovalScopeDto).ToList() ?? new List<PersonApprovalScopeDto>()
        };

        // The approval's own discipline wins, then the standard's, then 0. Example: approval value
        // null with a loaded standard whose discipline is 3 gives 3. If both are null, or the
        // standard is not loaded, the result is 0.
        dto.ApprovalDisciplineId = approval.ApprovalDisciplineId ?? approval.Standard?.ApprovalDisciplineId ?? 0;
        dto.MissingInvoiceInfo = approval.MissingInvoiceInfo;
        dto.MissingInvoiceInfoDate = approval.MissingInvoiceInfoDate;

        // Runs after the person-specific fields. It writes only base approval fields, none of the
        // ones assigned above, so the order does not overwrite anything.
        MapApproval(approval, dto);
        return dto;
    }

    /// <summary>
    /// Passes no company links or scopes, so every DTO in the list has empty ContactForCompanies
    /// and PersonApprovalScopes and a null CompanyId. Each approval still needs its CertifiedPerson
    /// loaded. An empty input gives an empty list.
    /// </summary>
    public static List<PersonApprovalDto> ToPersonApprovalDtos(IEnumerable<BririNia.Domain.Model.PersonApproval> approvals)
    {
        return approvals.Select(approval => ToPersonApprovalDto(approval)).ToList();
    }

    /// <summary>
    /// New approvals are always typed ApprovalTypeId.Person, whatever the caller sends. Revocation,
    /// revision, correction and missing-invoice fields are not taken from the create DTO, so they
    /// keep the entity's defaults.
    /// </summary>
    public static BririNia.Domain.Model.PersonApproval ToPersonApproval(PersonApprovalCreateDto dto)
    {
        return new BririNia.Domain.Model.PersonApproval
        {
            Number = dto.Number,
            Accredited = dto.Accredited,
            Name = BuildApprovalName(dto.FirstName, dto.LastName),
            ApprovalTypeId = ApprovalTypeId.Person,
            IssuerId = dto.IssuerId,
            ApprovalStatusId = dto.ApprovalStatusId,
            StatusChangedBy = dto.StatusChangedBy,
            ApplicationDate = dto.ApplicationDate,
            IssuedDate = dto.IssuedDate,
            ValidToDate = dto.ValidToDate,
            Comment = dto.Comment,
            EmployerId = dto.EmployerId,
            ApprovalDisciplineId = dto.ApprovalDisciplineId
        };
    }

    /// <summary>
    /// Unlike the create overload, this one takes ApprovalTypeId from the DTO. It also takes the
    /// revoked date from whichever of the two spellings is set.
    /// </summary>
    public static BririNia.Domain.Model.PersonApproval ToPersonApproval(PersonApprovalUpdateDto dto)
    {
        return new BririNia.Domain.Model.PersonApproval
        {
            Number = dto.Number,
            Accredited = dto.Accredited,
            Name = BuildApprovalName(dto.FirstName, dto.LastName),
            ApprovalTypeId = dto.ApprovalTypeId,
            IssuerId = dto.IssuerId,
            ApprovalStatusId = dto.ApprovalStatusId,
            StatusChangedBy = dto.StatusChangedBy,
            ApplicationDate = dto.ApplicationDate,
            IssuedDate = dto.IssuedDate,
            ValidToDate = dto.ValidToDate,
            RevocedDate = ResolveRevokedDate(dto.RevokedDate, dto.RevocedDate),
            RevisedDate = dto.RevisedDate,
            CorrectedDate = dto.CorrectedDate,
            Comment = dto.Comment,
            EmployerId = dto.EmployerId,
            ApprovalDisciplineId = dto.ApprovalDisciplineId,
            MissingInvoiceInfo = dto.MissingInvoiceInfo,
            MissingInvoiceInfoDate = dto.MissingInvoiceInfoDate
        };
    }

    /// <summary>
    /// Copies an update DTO onto an already loaded approval in place. ApprovalTypeId is not
    /// written, so the stored type stays unchanged on update.
    /// </summary>
    public static void UpdatePersonApproval(PersonApprovalUpdateDto source, BririNia.Domain.Model.PersonApproval target)
    {
        target.Number = source.Number;
        target.Accredited = source.Accredited;
        // The approval name is rebuilt from the person's names on every update, so editing the
        // names also renames the approval.
        target.Name = BuildApprovalName(source.FirstName, source.LastName);
        target.IssuerId = source.IssuerId;
        // Status and the user who changed it go through the entity's own SetApprovalStatus method,
        // while the constructors above assign ApprovalStatusId and StatusChangedBy directly.
        target.SetApprovalStatus(source.ApprovalStatusId, source.StatusChangedBy);
        target.ApplicationDate = source.ApplicationDate;
        target.IssuedDate = source.IssuedDate;
        target.ValidToDate = source.ValidToDate;
        // RevokedDate is preferred over RevocedDate. Both null clears the stored date.
        target.RevocedDate = ResolveRevokedDate(source.RevokedDate, source.RevocedDate);
        target.RevisedDate = source.RevisedDate;
        target.CorrectedDate = source.CorrectedDate;
        target.Comment = source.Comment;
        target.EmployerId = source.EmployerId;
        target.ApprovalDisciplineId = source.ApprovalDisciplineId;
        target.MissingInvoiceInfo = source.MissingInvoiceInfo;
        target.MissingInvoiceInfoDate = source.MissingInvoiceInfoDate;
    }

    /// <summary>
    /// Uses the strict parser. A non-blank birth date that cannot be read as a date makes
    /// DateTime.Parse throw a FormatException, which aborts the create.
    /// </summary>
    public static BririNia.Domain.Model.CertifiedPerson ToCertifiedPerson(PersonApprovalCreateDto dto)
    {
        return new BririNia.Domain.Model.CertifiedPerson
        {
            BirthDate = ParseBirthDateForCreate(dto.BirthDate),
            Address = dto.Address,
            ZipCode = dto.ZipCode,
            City = dto.City,
            PublishCity = dto.PublishCity,
            CountryId = dto.CountryId,
            FirstName = dto.FirstName,
            LastName = dto.LastName,
            Phone = dto.Phone,
            PublishPhone = dto.PublishPhone,
            Mobile = dto.Mobile,
            PublishMobile = dto.PublishMobile,
            Fax = dto.Fax,
            Email = dto.Email,
            PrivateEmail = dto.PrivateEmail,
            PublishEmail = dto.PublishEmail,
            Comment = dto.Comment
        };
    }

    /// <summary>
    /// Same field copy as the create overload, but with the lenient parser: an unreadable birth
    /// date becomes null instead of throwing.
    /// </summary>
    public static BririNia.Domain.Model.CertifiedPerson ToCertifiedPerson(PersonApprovalUpdateDto dto)
    {
        return new BririNia.Domain.Model.CertifiedPerson
        {
            BirthDate = ParseBirthDateForUpdate(dto.BirthDate),
            Address = dto.Address,
            ZipCode = dto.ZipCode,
            City = dto.City,
            PublishCity = dto.PublishCity,
            CountryId = dto.CountryId,
            FirstName = dto.FirstName,
            LastName = dto.LastName,
            Phone = dto.Phone,
            PublishPhone = dto.PublishPhone,
            Mobile = dto.Mobile,
            PublishMobile = dto.PublishMobile,
            Fax = dto.Fax,
            Email = dto.Email,
            PrivateEmail = dto.PrivateEmail,
            PublishEmail = dto.PublishEmail,
            Comment = dto.Comment
        };
    }

    public static void UpdateCertifiedPerson(PersonApprovalUpdateDto source, BririNia.Domain.Model.CertifiedPerson target)
    {
        // The lenient parser means a malformed or blank birth date in an update writes null over
        // the stored value rather than keeping it.
        target.BirthDate = ParseBirthDateForUpdate(source.BirthDate);
        target.Address = source.Address;
        target.ZipCode = source.ZipCode;
        target.City = source.City;
        target.PublishCity = source.PublishCity;
        target.CountryId = source.CountryId;
        target.FirstName = source.FirstName;
        target.LastName = source.LastName;
        target.Phone = source.Phone;
        target.PublishPhone = source.PublishPhone;
        target.Mobile = source.Mobile;
        target.PublishMobile = source.PublishMobile;
        target.Fax = source.Fax;
        target.Email = source.Email;
        target.PrivateEmail = source.PrivateEmail;
        target.PublishEmail = source.PublishEmail;
        target.Comment = source.Comment;
    }

    /// <summary>
    /// The enum Id is converted to its underlying integer for the DTO. The other fields are copied
    /// as they are.
    /// </summary>
    public static ApprovalTypeDto ToApprovalTypeDto(BririNia.Domain.Model.ApprovalType approvalType) =>
        new()
        {
            Id = MapApprovalTypeIdToInt(approvalType.Id),
            Name = approvalType.Name,
            Description = approvalType.Description,
            DescriptionEnglish = approvalType.DescriptionEnglish,
            Code = approvalType.Code
        };

    public static ApprovalStatusDto ToApprovalStatusDto(BririNia.Domain.Model.ApprovalStatus approvalStatus) =>
        new()
        {
            Id = approvalStatus.Id,
            Name = approvalStatus.Name
        };

    public static StandardDto ToStandardDto(ApprovalStandard standard) =>
        new()
        {
            Id = standard.Id,
            Name = standard.Name
        };

    public static LevelDto ToLevelDto(ApprovalLevel level) =>
        new()
        {
            Id = level.Id,
            Level = level.Level
        };

    public static CountryDto ToCountryDto(Country country) =>
        new()
        {
            Id = country.Id,
            Name = country.Name,
            Code = country.Code
        };

    /// <summary>
    /// Keeps the scope's ApprovalDisciplineId, which lets scopes be related to the discipline
    /// resolved for the approval.
    /// </summary>
    public static ScopeDto ToScopeDto(BririNia.Domain.Model.Scopes scope) =>
        new()
        {
            Id = scope.Id,
            Name = scope.Name,
            ApprovalDisciplineId = scope.ApprovalDisciplineId
        };

    /// <summary>
    /// Maps a certified person and chooses one company link as the primary one.
    /// </summary>
    private static CertifiedPersonDto ToCertifiedPersonDto(
        BririNia.Domain.Model.CertifiedPerson certifiedPerson,
        IEnumerable<CompanyPerson>? certifiedPersonCompanyLinks = null)
    {
        // Sorting by Id makes the choice of primary link deterministic. Example: links with Ids 7
        // and 3 give link 3 as primary, and ContactForCompanies lists 3 then 7. Null input becomes
        // an empty list, so FirstOrDefault yields null and CompanyId and Company stay null.
        var companyPersonLinks = certifiedPersonCompanyLinks?.OrderBy(cfc => cfc.Id).ToList() ?? new List<CompanyPerson>();
        // Company is only mapped when the primary link's Company navigation is loaded. CompanyId
        // comes from the link either way.
        var primaryCompanyPerson = companyPersonLinks.FirstOrDefault();

        return new CertifiedPersonDto
        {
            Id = certifiedPerson.Id,
            Address = certifiedPerson.Address,
            ZipCode = certifiedPerson.ZipCode,
            City = certifiedPerson.City,
            BirthDate = certifiedPerson.BirthDate,
            Comment = certifiedPerson.Comment,
            CountryId = certifiedPerson.CountryId,
            Country = certifiedPerson.Country != null ? ToCountryDto(certifiedPerson.Country) : null,
            FirstName = certifiedPerson.FirstName,
            LastName = certifiedPerson.LastName,
            Phone = certifiedPerson.Phone,
            Mobile = certifiedPerson.Mobile,
            Email = certifiedPerson.Email,
            PrivateEmail = certifiedPerson.PrivateEmail,
            Name = certifiedPerson.Name,
            Fax = certifiedPerson.Fax,
            PrefPhone = certifiedPerson.PrefPhone,
            CompanyId = primaryCompanyPerson?.CompanyId,
            ContactForCompanies = companyPersonLinks.Select(ToCompanyPersonDto).ToList(),
            Company = primaryCompanyPerson?.Company != null ? ToCompanyDto(primaryCompanyPerson.Company) : null,
            PublishCity = certifiedPerson.PublishCity,
            PublishEmail = certifiedPerson.PublishEmail,
            PublishMobile = certifiedPerson.PublishMobile,
            PublishPhone = certifiedPerson.PublishPhone,
            Discriminator = certifiedPerson.Discriminator,
            ApprovalOfficerForApprovals = new List<ApprovalDto>(),
            ContactForProductApprovals = new List<ProductApprovalDto>()
        };
    }

    /// <summary>
    /// Fills the base approval fields through MapApproval and sets the product collections to empty
    /// lists instead of mapping them.
    /// </summary>
    private static ProductApprovalDto ToProductApprovalDto(BririNia.Domain.Model.ProductApproval approval)
    {
        var dto = new ProductApprovalDto();
        MapApproval(approval, dto);

        dto.ProductGroups = new List<ProductGroupDto>();
        dto.Products = new List<ProductDto>();
        dto.ProductStandards = new List<ProductStandardDto>();

        return dto;
    }

    /// <summary>
    /// Gives a plain ApprovalDto with only the shared base fields, built by the same MapApproval
    /// path.
    /// </summary>
    private static ApprovalDto ToApprovalDto(BririNia.Domain.Model.Approval approval)
    {
        var dto = new ApprovalDto();
        MapApproval(approval, dto);
        return dto;
    }

    /// <summary>
    /// Shared by every approval DTO kind. Foreign-key Ids are always copied, while each related
    /// object is mapped only when its navigation is non-null, so unloaded relations show up as null
    /// objects next to valid Ids. The duplicate and coverage collections are always reset to empty
    /// lists here.
    /// </summary>
    private static void MapApproval(BririNia.Domain.Model.Approval approval, ApprovalDto target)
    {
        target.Id = approval.Id;
        target.Number = approval.Number;
        target.Accredited = approval.Accredited;
        target.Name = approval.Name;
        target.ApprovalType = approval.ApprovalType != null ? ToApprovalTypeDto(approval.ApprovalType) : null;
        target.ApprovalTypeId = approval.ApprovalTypeId;
        target.Issuer = approval.Issuer != null ? ToCompanyDto(approval.Issuer) : null;
        target.IssuerId = approval.IssuerId;
        target.Holder = approval.Holder != null ? ToHolderDto(approval.Holder) : null;
        target.HolderId = approval.HolderId;
        target.InitialProject = approval.InitialProject != null ? ToProjectDto(approval.InitialProject) : null;
        target.InitialProjectId = approval.InitialProjectId;
        target.ApprovalOfficer = approval.ApprovalOfficer != null ? ToApprovalOfficerDto(approval.ApprovalOfficer) : null;
        target.ApprovalOfficerId = approval.ApprovalOfficerId;
        target.ApprovalStatus = approval.ApprovalStatus != null ? ToApprovalStatusDto(approval.ApprovalStatus) : null;
        target.ApprovalStatusId = approval.ApprovalStatusId;
        target.StatusDate = approval.StatusDate;
        target.StatusChangedBy = approval.StatusChangedBy;
        target.Description = approval.Description;
        target.ApplicationDate = approval.ApplicationDate;
        target.IssuedDate = approval.IssuedDate;
        target.RevisedDate = approval.RevisedDate;
        target.ValidToDate = approval.ValidToDate;
        // Both DTO spellings get the same stored RevocedDate, matching ResolveRevokedDate on the
        // way in.
        target.RevokedDate = approval.RevocedDate;
        target.RevocedDate = approval.RevocedDate;
        target.RenewalSentDate = approval.RenewalSentDate;
        target.RenewalRecvDate = approval.RenewalRecvDate;
        target.HeadOfResearch = approval.HeadOfResearch != null ? ToHeadOfResearchSimpleDto(approval.HeadOfResearch) : null;
        target.HeadOfResearchId = approval.HeadOfResearchId;
        target.HeadOfResearchComment = approval.HeadOfResearchComment;
        target.RevisionOfficer = approval.RevisionOfficer != null ? ToEmployeeDto(approval.RevisionOfficer) : null;
        target.RevisionOfficerId = approval.RevisionOfficerId;
        target.ApprovalFee = approval.ApprovalFee;
        // The fee class is converted by ControlFeeMapper, not by this class.
        target.ApprovalFeeClass = approval.ApprovalFeeClass != null ? ControlFeeMapper.ToApprovalFeeDto(approval.ApprovalFeeClass) : null;
        target.ApprovalFeeId = approval.ApprovalFeeId;
        target.Comment = approval.Comment;
        target.StatusComment = approval.StatusComment;
        target.EnName = approval.EnName;
        target.EnDescription = approval.EnDescription;
        target.Discriminator = approval.Discriminator;
        target.Duplicates = new List<ApprovalDuplicateDto>();
        target.CoveredCertificates = new List<ApprovalCoverageDto>();
        target.CoveredBy = new List<ApprovalCoverageDto>();
    }

    private static CompanyPersonDto ToCompanyPersonDto(CompanyPerson companyPerson)
    {
        return new CompanyPersonDto
        {
            Id = companyPerson.Id,
            CompanyId = companyPerson.CompanyId,
            Company = companyPerson.Company != null ? ToCompanyDto(companyPerson.Company) : null,
            PersonId = companyPerson.PersonId,
            Email = companyPerson.Email
        };
    }

    private static EmployeeDto ToEmployeeDto(BririNia.Domain.Model.Employee employee)
    {
        return new EmployeeDto
        {
            Id = employee.Id,
            FirstName = employee.FirstName,
            LastName = employee.LastName,
            GroupName = employee.Group?.Name ?? string.Empty,
            UserName = employee.UserName,
            Email = employee.Email ?? string.Empty,
            CompanyName = string.Empty,
            FormerEmployee = employee.FormerEmployee ?? false
        };
    }

    /// <summary>
    /// Precondition: the scope's Scope navigation must be loaded. ToScopeDto reads its members
    /// without a null check, so a null Scope throws a NullReferenceException.
    /// </summary>
    private static PersonApprovalScopeDto ToPersonApprovalScopeDto(Domain.Model.PersonApprovalScope scope)
    {
        return new PersonApprovalScopeDto
        {
            ScopeId = scope.ScopeId,
            Scope = ToScopeDto(scope.Scope),
            PersonApprovalId = scope.PersonApprovalId
        };
    }

    /// <summary>
    /// Shallow company copy. Parent is null while ParentId is kept, and the address, contact,
    /// approval and product collections are empty lists, so only the company's own columns are
    /// read.
    /// </summary>
    private static Application.Features.Companies.CompanyDto ToCompanyDto(Company company)
    {
        return new Application.Features.Companies.CompanyDto
        {
            Id = company.Id,
            Parent = null,
            ParentId = company.ParentId,
            CustomerNumber = company.CustomerNumber,
            OrgNumber = company.OrgNumber,
            Name = company.Name,
            Addresses = new List<AddressDto>(),
            Phone = company.Phone,
            Fax = company.Fax,
            Email = company.Email,
            HomePage = company.HomePage,
            Enterprise = company.Enterprise,
            IsActive = company.IsActive,
            Contacts = new List<PersonDto>(),
            Approvals = new List<SimpleApprovalDto>(),
            Products = new List<SimpleProductDto>(),
            Comment = company.Comment
        };
    }

    /// <summary>
    /// A company shown as a holder carries only Id, organisation number, name and email. A null
    /// email becomes an empty string.
    /// </summary>
    private static Application.Features.Companies.HolderDto ToHolderDto(Company company) => new()
    {
        Id = company.Id,
        OrgNumber = company.OrgNumber,
        Name = company.Name,
        Email = company.Email ?? string.Empty
    };

    /// <summary>
    /// The approval officer DTO carries only the Id and the two name parts.
    /// </summary>
    private static Application.Features.Persons.ApprovalOfficerDto ToApprovalOfficerDto(Person person) => new()
    {
        Id = person.Id,
        FirstName = person.FirstName,
        LastName = person.LastName
    };

    /// <summary>
    /// The project manager is mapped only when loaded. The historical fee and approval collections
    /// are set to null here, not to empty lists as for companies.
    /// </summary>
    private static ProjectDto ToProjectDto(Project project) => new()
    {
        Id = project.Id,
        Number = project.Number,
        Name = project.Name,
        Comment = project.Comment,
        ProjectManagerId = project.ProjectManagerId,
        ProjectManager = project.ProjectManager != null ? ToEmployeeDto(project.ProjectManager) : null,
        ControlFee = project.ControlFee,
        HistoricalControlFees = null,
        InitialProjectApprovals = null,
        ControlProjectApprovals = null
    };

    /// <summary>
    /// Unlike the approval officer mapping, this one also copies the employee's combined Name.
    /// </summary>
    private static HeadOfResearchSimpleDto ToHeadOfResearchSimpleDto(Domain.Model.Employee employee) => new()
    {
        Id = employee.Id,
        FirstName = employee.FirstName,
        LastName = employee.LastName,
        Name = employee.Name
    };

    /// <summary>
    /// Number and name of each linked certificate are null when that certificate's navigation is
    /// not loaded. The Ids are always copied.
    /// </summary>
    private static ApprovalDuplicateDto ToApprovalDuplicateDto(ApprovalDuplicate duplicate) => new()
    {
        Id = duplicate.Id,
        MainCertificateId = duplicate.MainCertificateId,
        MainCertificateNumber = duplicate.MainCertificate?.Number,
        MainCertificateName = duplicate.MainCertificate?.Name,
        DuplicateCertificateId = duplicate.DuplicateCertificateId,
        DuplicateCertificateNumber = duplicate.DuplicateCertificate?.Number,
        DuplicateCertificateName = duplicate.DuplicateCertificate?.Name,
        CreatedDate = duplicate.CreatedDate,
        CreatedBy = duplicate.CreatedBy,
        Comment = duplicate.Comment
    };

    /// <summary>
    /// Same pattern as duplicates: the covering and covered approval details are null when not
    /// loaded, and IsActive is copied as it is.
    /// </summary>
    private static ApprovalCoverageDto ToApprovalCoverageDto(ApprovalCoverage coverage) => new()
    {
        Id = coverage.Id,
        CoveringApprovalId = coverage.CoveringApprovalId,
        CoveringApprovalNumber = coverage.CoveringApproval?.Number,
        CoveringApprovalName = coverage.CoveringApproval?.Name,
        CoveredCertificateId = coverage.CoveredCertificateId,
        CoveredCertificateNumber = coverage.CoveredCertificate?.Number,
        CoveredCertificateName = coverage.CoveredCertificate?.Name,
        CreatedDate = coverage.CreatedDate,
        CreatedBy = coverage.CreatedBy,
        Comment = coverage.Comment,
        IsActive = coverage.IsActive
    };

    /// <summary>
    /// Blank or whitespace parts are treated as empty, then the joined string is trimmed. Example:
    /// "Anna" and null gives "Anna " and then "Anna". A blank first name with "Berg" gives "Berg".
    /// Both blank gives an empty string.
    /// </summary>
    private static string BuildApprovalName(string? firstName, string? lastName) =>
        $"{(string.IsNullOrWhiteSpace(firstName) ? string.Empty : firstName)} {(string.IsNullOrWhiteSpace(lastName) ? string.Empty : lastName)}".Trim();

    /// <summary>
    /// Blank input gives null. Any other text is parsed with current-culture rules and throws if it
    /// is not a date.
    /// </summary>
    private static DateTime? ParseBirthDateForCreate(string? birthDate) =>
        !string.IsNullOrWhiteSpace(birthDate) ? DateTime.Parse(birthDate) : null;

    /// <summary>
    /// Blank input or text that TryParse rejects gives null, so this never throws.
    /// </summary>
    private static DateTime? ParseBirthDateForUpdate(string? birthDate) =>
        !string.IsNullOrWhiteSpace(birthDate) && DateTime.TryParse(birthDate, out var parsed) ? parsed : null;

    /// <summary>
    /// Explicit enum-to-int cast: the DTO receives the enum member's underlying value.
    /// </summary>
    private static int MapApprovalTypeIdToInt(ApprovalTypeId approvalTypeId)
    {
        return (int)approvalTypeId;
    }

    /// <summary>
    /// The first non-null argument wins, so the correctly spelled field takes priority. Both null
    /// returns null.
    /// </summary>
    private static DateTime? ResolveRevokedDate(DateTime? revokedDate, DateTime? revocedDate) =>
        revokedDate ?? revocedDate;
}
