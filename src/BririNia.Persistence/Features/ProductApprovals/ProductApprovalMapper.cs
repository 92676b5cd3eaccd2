/*
 * Converts product approval entities, and the records they link to, into the DTOs of the
 * application layer. The main mapper reads the approval's own navigation properties and also takes
 * optional link collections for products, product companies, product groups, product standards and
 * CPR groups. It groups the product companies by product id so that each product DTO gets only its
 * own manufacturers. Small helpers map each nested entity. A navigation that is not loaded becomes
 * a null member, while its foreign key id is still copied. The class has no fields, so the methods
 * share no state and can be called in any order.
 */
using BririNia.Application.Common.Contracts;
using BririNia.Application.Features.Companies;
using BririNia.Application.Features.ControlFees;
using BririNia.Application.Features.Employees;
using BririNia.Application.Features.Lookup;
using BririNia.Application.Features.Persons;
using BririNia.Application.Features.Projects;
using BririNia.Application.Features.ProductApprovals;
using BririNia.Domain.Model;
using BririNia.Persistence.Features.ControlFees;

namespace BririNia.Persistence.Features.ProductApprovals;

public static class ProductApprovalMapper
{
    /// <summary>
    /// Every link collection is optional, and a null argument counts the same as an empty one, so
    /// the matching DTO list comes out empty rather than null. Each argument is enumerated once
    /// here, so a deferred query passed in is not run again later in the method.
    /// </summary>
    public static ProductApprovalDto ToProductApprovalDto(
        ProductApproval approval,
        IEnumerable<Product>? products = null,
        IEnumerable<ProductCompany>? productCompanies = null,
        IEnumerable<ProductApprovalProductGroup>? productGroupLinks = null,
        IEnumerable<ProductApprovalProductStandard>? productStandardLinks = null,
        IEnumerable<ProductApprovalCprGroup>? cprGroupLinks = null)
    {
        var productList = products?.ToList() ?? [];
        // Grouping before ToDictionary leaves one key per ProductId, so repeated product ids
        // cannot make ToDictionary throw. For example, rows with ProductId 5, 5 and 7 give {5: two
        // rows, 7: one row}. A product with id 9 then finds no key and gets an empty manufacturer
        // list from GetValueOrDefault further down. A null productCompanies gives an empty
        // dictionary.
        var productCompaniesByProductId = productCompanies?
                .GroupBy(company => company.ProductId)
                .ToDictionary(
                    group => group.Key,
                    group => group.AsEnumerable()
                ) ?? [];
        // Product group, product standard and CPR group links whose navigation is null are
        // filtered out in the initializer below. Such a link adds nothing to the DTO, and its id
        // is not kept.
        var productGroupList = productGroupLinks?.ToList() ?? [];
        var productStandardList = productStandardLinks?.ToList() ?? [];
        var cprGroupList = cprGroupLinks?.ToList() ?? [];

        // Each navigation is mapped only when it was loaded, and its id field is copied either
        // way, so callers can still read the foreign key. Duplicates, CoveredCertificates and
        // CoveredBy are always empty here. Nobbs, Gtins and Nrfs are null, with their counts set
        // to zero, so any caller that needs them must fill them in afterwards. A null
        // ProductStandardComment becomes an empty string.
        return new ProductApprovalDto
        {
            Id = approval.Id,
            Number = approval.Number,
            Accredited = approval.Accredited,
            Name = approval.Name,
            ApprovalType = approval.ApprovalType == null ? null : ToApprovalTypeDto(approval.ApprovalType),
            ApprovalTypeId = approval.ApprovalTypeId,
            Issuer = approval.Issuer == null ? null : ToCompanyDto(approval.Issuer),
            IssuerId = approval.IssuerId,
            Holder = approval.Holder == null ? null : ToHolderDto(approval.Holder),
            HolderId = approval.HolderId,
            InitialProject = approval.InitialProject == null ? null : ToProjectDto(approval.InitialProject),
            InitialProjectId = approval.InitialProjectId,
            ApprovalOfficer = approval.ApprovalOfficer == null ? null : ToApprovalOfficerDto(approval.ApprovalOfficer),
            ApprovalOfficerId = approval.ApprovalOfficerId,
            ApprovalStatus = approval.ApprovalStatus == null ? null : ToApprovalStatusDto(approval.ApprovalStatus),
            ApprovalStatusId = approval.ApprovalStatusId,
            StatusDate = approval.StatusDate,
            StatusChangedBy = approval.StatusChangedBy,
            Description = approval.Description,
            ApplicationDate = approval.ApplicationDate,
            IssuedDate = approval.IssuedDate,
            RevisedDate = approval.RevisedDate,
            ValidToDate = approval.ValidToDate,
            RevokedDate = approval.RevocedDate,
            RevocedDate = approval.RevocedDate,
            RenewalSentDate = approval.RenewalSentDate,
            RenewalRecvDate = approval.RenewalRecvDate,
            HeadOfResearch = approval.HeadOfResearch == null ? null : ToHeadOfResearchSimpleDto(approval.HeadOfResearch),
            HeadOfResearchId = approval.HeadOfResearchId,
            HeadOfResearchComment = approval.HeadOfResearchComment,
            RevisionOfficer = approval.RevisionOfficer == null ? null : ToEmployeeDto(approval.RevisionOfficer),
            RevisionOfficerId = approval.RevisionOfficerId,
            ApprovalFee = approval.ApprovalFee,
            ApprovalFeeClass = approval.ApprovalFeeClass == null ? null : ControlFeeMapper.ToApprovalFeeDto(approval.ApprovalFeeClass),
            ApprovalFeeId = approval.ApprovalFeeId,
            Comment = approval.Comment,
            StatusComment = approval.StatusComment,
            EnName = approval.EnName,
            EnDescription = approval.EnDescription,
            Discriminator = approval.Discriminator,
            Duplicates = [],
            CoveredCertificates = [],
            CoveredBy = [],
            ArchievedDate = approval.ArchievedDate,
            CertificateExpirationDate = approval.CertificateExpirationDate,
            ConfirmationSentDate = approval.ConfirmationSendtDate,
            ContractReceivedDate = approval.ContractReceivedDate,
            ContractSentDate = approval.ContractSentDate,
            CorrectedDate = approval.CorrectedDate,
            ControlFrequencyId = approval.ControlFrequencyId,
            ControlFrequency = approval.ControlFrequency == null ? null : ToFollowUpFrequencyDto(approval.ControlFrequency),
            ControlProjectId = approval.ControlProjectId,
            ControlProject = approval.ControlProject == null ? null : ToControlProjectDto(approval.ControlProject),
            EnvironmentalDeclaration = approval.EnvironmentalDeclaration,
            HolderContactId = approval.HolderContactId,
            HolderContact = approval.HolderContact == null ? null : ToHolderContactSimpleDto(approval.HolderContact),
            InspectionFrequencyId = approval.InspectionFrequencyId,
            InspectionFrequency = approval.InspectionFrequency == null ? null : ToFollowUpFrequencyDto(approval.InspectionFrequency),
            ProductStandardComment = approval.ProductStandardComment ?? string.Empty,
            UnderRevision = approval.UnderRevision,
            RenewalIntent = approval.RenewalIntent,
            RevisionPortfolioComment = approval.RevisionPortfolioComment,
            ProductGroups = productGroupList
                .Where(link => link.ProductGroup is not null)
                .Select(link => ToProductGroupDto(link.ProductGroup!))
                .ToList(),
            Products = productList
                .Select(product => ToProductDto(product, productCompaniesByProductId.GetValueOrDefault(product.Id, [])))
                .ToList(),
            ProductStandards = productStandardList
                .Where(link => link.ProductStandard is not null)
                .Select(link => ToProductStandardDto(link.ProductStandard!))
                .ToList(),
            CprGroups = cprGroupList
                .Where(link => link.CprGroup is not null)
                .Select(link => ToCprGroupDto(link.CprGroup!))
                .ToList(),
            Nobbs = null,
            Gtins = null,
            Nrfs = null,
            NobbCount = 0,
            GtinCount = 0,
            NrfCount = 0,
        };
    }

    /// <summary>
    /// Calls the main mapper with no link collections. The Products, ProductGroups,
    /// ProductStandards and CprGroups lists in each result are therefore empty, whatever the
    /// entities hold, and only the approval's own navigations are mapped. The output keeps the
    /// input order, and an empty input gives an empty list.
    /// </summary>
    public static List<ProductApprovalDto> ToProductApprovalDtos(IEnumerable<ProductApproval> approvals)
    {
        return approvals
            .Select(approval => ToProductApprovalDto(approval))
            .ToList();
    }

    /// <summary>
    /// Copies only the two keys of the join row and reads no navigation, so it works even when
    /// neither side is loaded.
    /// </summary>
    public static ProductApprovalProductStandardDto ToProductApprovalProductStandardDto(ProductApprovalProductStandard productApprovalProductStandard)
    {
        return new ProductApprovalProductStandardDto
        {
            ProductApprovalId = productApprovalProductStandard.ProductApprovalId,
            ProductStandardId = productApprovalProductStandard.ProductStandardId
        };
    }

    public static ProductStandardDto ToProductStandardDto(ProductStandard productStandard)
    {
        return new ProductStandardDto
        {
            Id = productStandard.Id,
            Name = productStandard.Name
        };
    }

    /// <summary>
    /// Keeps the input order, and each standard is mapped on its own.
    /// </summary>
    public static List<ProductStandardDto> ToProductStandardDtos(IEnumerable<ProductStandard> productStandards)
    {
        return productStandards.Select(ToProductStandardDto).ToList();
    }

    /// <summary>
    /// Maps each join row by its keys alone and keeps the input order.
    /// </summary>
    public static List<ProductApprovalProductStandardDto> ToProductApprovalProductStandardDtos(IEnumerable<ProductApprovalProductStandard> productStandards)
    {
        return productStandards.Select(ToProductApprovalProductStandardDto).ToList();
    }

    /// <summary>
    /// The entity Id is cast explicitly to int because the DTO holds a plain int.
    /// </summary>
    public static ApprovalTypeDto ToApprovalTypeDto(ApprovalType approvalType)
    {
        return new ApprovalTypeDto
        {
            Id = (int)approvalType.Id,
            Name = approvalType.Name,
            Description = approvalType.Description,
            DescriptionEnglish = approvalType.DescriptionEnglish,
            Code = approvalType.Code
        };
    }

    public static ApprovalStatusDto ToApprovalStatusDto(ApprovalStatus approvalStatus)
    {
        return new ApprovalStatusDto
        {
            Id = approvalStatus.Id,
            Name = approvalStatus.Name
        };
    }

    /// <summary>
    /// The DTO type is written with its full namespace. Frequency and Interval are copied as they
    /// are, with no calculation or check between them.
    /// </summary>
    public static BririNia.Application.Features.FollowUps.FollowUpFrequencyDto ToFollowUpFrequencyDto(FollowUpFrequency followUpFrequency)
    {
        return new BririNia.Application.Features.FollowUps.FollowUpFrequencyDto
        {
            Id = followUpFrequency.Id,
            Name = followUpFrequency.Name,
            Frequency = followUpFrequency.Frequency,
            Interval = followUpFrequency.Interval
        };
    }

    public static CprGroupDto ToCprGroupDto(CprGroup cprGroup)
    {
        return new CprGroupDto
        {
            Id = cprGroup.Id,
            Name = cprGroup.Name
        };
    }

    /// <summary>
    /// Children is left null, so this builds no tree. Only ParentId points to the parent group, and
    /// a caller that needs the hierarchy must assemble it from the flat groups.
    /// </summary>
    public static ProductGroupDto ToProductGroupDto(ProductGroup productGroup)
    {
        return new ProductGroupDto
        {
            Id = productGroup.Id,
            Name = productGroup.Name,
            ParentId = productGroup.ParentId,
            Children = null,
            EnName = productGroup.EnName,
        };
    }

    /// <summary>
    /// Used for a product's manufacturers. Only the id and name are kept.
    /// </summary>
    public static CompanySimpleDto ToCompanySimpleDto(Company company)
    {
        return new CompanySimpleDto
        {
            Id = company.Id,
            Name = company.Name
        };
    }

    /// <summary>
    /// CompanyIds takes the id from every manufacturer row, but Companies takes only rows whose
    /// Company is loaded, so the two lists can differ in length. For example, three links with one
    /// Company not loaded give three ids but two companies. A null EnName becomes an empty string.
    /// </summary>
    private static ProductDto ToProductDto(Product product, IEnumerable<ProductCompany>? manufacturers = null)
    {
        var manufacturerList = manufacturers?.ToList() ?? [];
        return new ProductDto
        {
            Id = product.Id,
            Name = product.Name,
            EnName = product.EnName ?? string.Empty,
            ProductApprovalId = product.ProductApprovalId,
            CompanyIds = manufacturerList.Select(manufacturer => manufacturer.CompanyId).ToList(),
            Companies = manufacturerList
                .Where(manufacturer => manufacturer.Company != null)
                .Select(manufacturer => ToCompanySimpleDto(manufacturer.Company!))
                .ToList()
        };
    }

    /// <summary>
    /// Maps the holder company to a slim shape. A null Email becomes an empty string, while
    /// ToCompanyDto further down keeps Email as it is.
    /// </summary>
    private static HolderDto ToHolderDto(Company company)
    {
        return new HolderDto
        {
            Id = company.Id,
            OrgNumber = company.OrgNumber,
            Name = company.Name,
            Email = company.Email ?? string.Empty
        };
    }

    /// <summary>
    /// The contact's Name is copied as it stands, next to FirstName and LastName, and is not built
    /// from them. A null Email becomes an empty string.
    /// </summary>
    private static HolderContactSimpleDto ToHolderContactSimpleDto(Person person)
    {
        return new HolderContactSimpleDto
        {
            Id = person.Id,
            FirstName = person.FirstName,
            LastName = person.LastName,
            Name = person.Name,
            Email = person.Email ?? string.Empty
        };
    }

    /// <summary>
    /// Only the id and the two name parts are carried, with no contact details.
    /// </summary>
    private static ApprovalOfficerDto ToApprovalOfficerDto(Person person)
    {
        return new ApprovalOfficerDto
        {
            Id = person.Id,
            FirstName = person.FirstName,
            LastName = person.LastName
        };
    }

    /// <summary>
    /// Copies FirstName, LastName and Name each directly from the employee, and combines nothing.
    /// </summary>
    private static HeadOfResearchSimpleDto ToHeadOfResearchSimpleDto(Employee employee)
    {
        return new HeadOfResearchSimpleDto
        {
            Id = employee.Id,
            FirstName = employee.FirstName,
            LastName = employee.LastName,
            Name = employee.Name
        };
    }

    /// <summary>
    /// The project manager is mapped as a full employee DTO when loaded. HistoricalControlFees and
    /// both approval collections are left null, so mapping stops at the project and never walks
    /// back into approvals.
    /// </summary>
    private static ProjectDto ToProjectDto(Project project)
    {
        return new ProjectDto
        {
            Id = project.Id,
            Number = project.Number,
            Name = project.Name,
            Comment = project.Comment,
            ProjectManagerId = project.ProjectManagerId,
            ProjectManager = project.ProjectManager == null ? null : ToEmployeeDto(project.ProjectManager),
            ControlFee = project.ControlFee,
            HistoricalControlFees = null,
            InitialProjectApprovals = null,
            ControlProjectApprovals = null
        };
    }

    /// <summary>
    /// Flattens the project for the approval view: the manager becomes just a name, which is null
    /// when the manager is not loaded, while ProjectManagerId is still copied.
    /// </summary>
    private static Application.Features.ProductApprovals.ControlProjectDto ToControlProjectDto(Project project)
    {
        return new Application.Features.ProductApprovals.ControlProjectDto
        {
            Id = project.Id,
            Number = project.Number,
            Name = project.Name,
            ProjectManagerId = project.ProjectManagerId,
            ProjectManagerName = project.ProjectManager?.Name,
            ControlFee = project.ControlFee,
            Comment = project.Comment
        };
    }

    /// <summary>
    /// A missing group gives an empty GroupName, and a null FormerEmployee counts as false.
    /// CompanyName is always empty because nothing here looks up a company for the employee.
    /// </summary>
    private static EmployeeDto ToEmployeeDto(Employee employee)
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
    /// Only the company's scalar fields and ParentId are filled. Parent is null, and the addresses,
    /// contacts, approvals and products are empty lists, so a caller needing them must load and map
    /// them separately.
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
    /// Both certificate ids are copied as they are. Each number and name is read through a
    /// null-conditional access, so it is null when that certificate's navigation is not loaded.
    /// </summary>
    private static ApprovalDuplicateDto ToApprovalDuplicateDto(ApprovalDuplicate duplicate)
    {
        return new ApprovalDuplicateDto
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
    }

    /// <summary>
    /// Same pattern as the duplicate mapper: the ids are always copied, while numbers and names are
    /// null for a covering approval or covered certificate that is not loaded. IsActive is passed
    /// through unchanged.
    /// </summary>
    private static ApprovalCoverageDto ToApprovalCoverageDto(ApprovalCoverage coverage)
    {
        return new ApprovalCoverageDto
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
    }
}
