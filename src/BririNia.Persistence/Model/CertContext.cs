/*
 * Defines the Entity Framework Core context for the application's data, built on Audit.NET's
 * AuditDbContext so that saving changes can produce audit events. The class attribute sets the
 * auditing options, and the constructor switches auditing off unless the globally configured
 * Audit.NET data provider is an EntityFrameworkDataProvider. The DbSet properties expose domain
 * types and persistence entities through the same context, so one SaveChanges call writes all of
 * them together. Keys, relationships and table settings are not declared here. OnModelCreating
 * loads them from the entity configuration classes in this assembly.
 */
using BririNia.Persistence.Model.Entities;
using Audit.Core;
using BririNia.Domain.Model;
using Microsoft.EntityFrameworkCore;
using Audit.EntityFramework;
using Audit.EntityFramework.Providers;

namespace BririNia.Persistence.Model;

/// <summary>
/// OptOut mode audits every entity except those explicitly excluded. IncludeEntityObjects set to
/// false keeps the entity objects themselves out of each audit event. AuditEventType gives the
/// event type string pattern used for events from this context.
/// </summary>
[AuditDbContext(
    Mode = AuditOptionMode.OptOut,
    IncludeEntityObjects = false,
    AuditEventType = "BririNia:{entity}"
)]
public class CertContext : AuditDbContext
{
    public CertContext(DbContextOptions<CertContext> options)
        : base(options)
    {
        // Configuration.DataProvider is global and is read once per context instance, so a
        // provider change affects only contexts created afterwards. The `is not` test is also true
        // for null, so with no provider configured the context saves without auditing.
        AuditDisabled = Configuration.DataProvider is not EntityFrameworkDataProvider;
    }

    /// <summary>
    /// Holds AuditEvent rows, which record table name, key, user, action and old and new values
    /// alongside the domain tables.
    /// </summary>
    public virtual DbSet<AuditEvent> AuditEvents { get; set; }

    /// <summary>
    /// By EF Core convention each set's property name is the default table name unless a
    /// configuration class overrides it.
    /// </summary>
    public virtual DbSet<Group> Groups { get; set; }
    public virtual DbSet<Approval> Approvals { get; set; }
    public virtual DbSet<ProductApproval> ProductApprovals { get; set; }
    public virtual DbSet<ProductApprovalProductGroup> ProductApprovalProductGroups { get; set; }
    public virtual DbSet<ProductApprovalProductStandard> ProductApprovalProductStandards { get; set; }
    public virtual DbSet<ProductApprovalCprGroup> ProductApprovalCprGroups { get; set; }
    public virtual DbSet<PersonApproval> PersonApprovals { get; set; }
    public virtual DbSet<ApprovalStandard> ApprovalStandards { get; set; }
    public virtual DbSet<ApprovalDiscipline> ApprovalDisciplines { get; set; }
    public virtual DbSet<ProductStandard> ProductStandards { get; set; }
    public virtual DbSet<CprGroup> CprGroups { get; set; }
    public virtual DbSet<ApprovalLevel> ApprovalLevels { get; set; }
    public virtual DbSet<ApprovalType> ApprovalTypes { get; set; }
    public virtual DbSet<ApprovalFee> ApprovalFees { get; set; }
    /// <summary>
    /// The property is singular, unlike most sets here, so under the default naming the table is
    /// also called ApprovalStatus.
    /// </summary>
    public virtual DbSet<ApprovalStatus> ApprovalStatus { get; set; }
    public virtual DbSet<ApprovalDuplicate> ApprovalDuplicates { get; set; }
    public virtual DbSet<ApprovalCoverage> ApprovalCoverages { get; set; }
    public virtual DbSet<ApprovalSnapshot> ApprovalSnapshots { get; set; }
    public virtual DbSet<ApprovalSnapshotCount> ApprovalSnapshotCounts { get; set; }
    /// <summary>
    /// ApprovalDocument and ProdocMatrixDocument both derive from Document. EF Core therefore maps
    /// them as one inheritance hierarchy, and querying Documents also returns rows of the derived
    /// types.
    /// </summary>
    public virtual DbSet<Document> Documents { get; set; }
    public virtual DbSet<ApprovalDocument> ApprovalDocuments { get; set; }
    public virtual DbSet<DocumentLanguage> DocumentLanguages { get; set; }
    public virtual DbSet<Product> Products { get; set; }
    public virtual DbSet<ProductCompany> ProductCompanies { get; set; }
    public virtual DbSet<Project> Projects { get; set; }
    public virtual DbSet<Company> Companies { get; set; }
    public virtual DbSet<Address> Addresses { get; set; }
    public virtual DbSet<AddressType> AddressTypes { get; set; }
    public virtual DbSet<Country> Countries { get; set; }
    public virtual DbSet<Person> People { get; set; }
    public virtual DbSet<CompanyPerson> CompanyPeople { get; set; }
    public virtual DbSet<CertifiedPerson> CertifiedPeople { get; set; }
    public virtual DbSet<Employee> Employees { get; set; }
    public virtual DbSet<EmployeeRole> EmployeeRoles { get; set; }
    public virtual DbSet<Role> Roles { get; set; }
    /// <summary>
    /// The property name differs from the entity type RolePageAccess, so code must use
    /// RolePagePermissions to reach these rows.
    /// </summary>
    public virtual DbSet<RolePageAccess> RolePagePermissions { get; set; }
    public virtual DbSet<FollowUp> FollowUps { get; set; }
    public virtual DbSet<FollowUpType> FollowUpTypes { get; set; }
    public virtual DbSet<FollowUpResult> FollowUpResults { get; set; }
    public virtual DbSet<FollowUpFrequency> FollowUpFrequencies { get; set; }
    public virtual DbSet<ProdocMatrix> ProdocMatrixes { get; set; }
    public virtual DbSet<ProdocMatrixProductGroup> ProdocMatrixProductGroups { get; set; }
    public virtual DbSet<ProdocMatrixStandard> ProdocMatrixStandards { get; set; }
    public virtual DbSet<ProdocMatrixStatus> ProdocMatrixStatuses { get; set; }
    public virtual DbSet<ProdocMatrixDocument> ProdocMatrixDocuments { get; set; }
    public virtual DbSet<ProductGroup> ProductGroups { get; set; }

    public virtual DbSet<ImportEntityMap> ImportEntityMaps { get; set; }
    public virtual DbSet<ImportError> ImportErrors { get; set; }

    public virtual DbSet<SearchWord> SearchWords { get; set; }

    public virtual DbSet<Nobb> Nobbs { get; set; }
    public virtual DbSet<ProductApprovalNobb> ProductApprovalNobbs { get; set; }

    public virtual DbSet<Nrf> Nrfs { get; set; }
    public virtual DbSet<ProductApprovalNrf> ProductApprovalNrfs { get; set; }

    public virtual DbSet<Gtin> Gtins { get; set; }
    public virtual DbSet<ProductApprovalGtin> ProductApprovalGtins { get; set; }

    public virtual DbSet<PersonApprovalScope> PersonApprovalScopes { get; set; }
    public virtual DbSet<PersonApprovalNumberClaim> PersonApprovalNumberClaims { get; set; }
    public virtual DbSet<Scopes> Scopes { get; set; }

    public virtual DbSet<PersonPicture> PersonPictures { get; set; }

    public virtual DbSet<AdditionalEmailRecipient> AdditionalEmailRecipients { get; set; }

    public virtual DbSet<RevisionChecklist> RevisionChecklists { get; set; }
    public virtual DbSet<RevisionChecklistTask> RevisionChecklistTasks { get; set; }
    public virtual DbSet<RevisionChecklistSection> RevisionChecklistSections { get; set; }

    public virtual DbSet<RevisionChecklistTemplate> RevisionChecklistTemplates { get; set; }
    public virtual DbSet<RevisionChecklistTemplateSection> RevisionChecklistTemplateSections { get; set; }
    public virtual DbSet<RevisionChecklistTemplateTask> RevisionChecklistTemplateTasks { get; set; }

    public virtual DbSet<RevisionChecklistTaskMessage> RevisionChecklistTaskMessages { get; set; }

    public virtual DbSet<ProductApprovalRevisionPortfolioMessage> ProductApprovalRevisionPortfolioMessages { get; set; }
    public virtual DbSet<ProductApprovalValidToExtension> ProductApprovalValidToExtensions { get; set; }

    /// <summary>
    /// UserNotification is abstract, so every row read through this set materialises as one of its
    /// derived notification types.
    /// </summary>
    public virtual DbSet<UserNotification> UserNotifications { get; set; }

    public virtual DbSet<GridViewTemplate> GridViewTemplates { get; set; }
    public virtual DbSet<GridViewTemplateShare> GridViewTemplateShares { get; set; }

    public virtual DbSet<ApplicationSubmission> ApplicationSubmissions { get; set; }
    public virtual DbSet<ApplicationSubmissionAttachment> ApplicationSubmissionAttachments { get; set; }
    public virtual DbSet<ApplicationSubmissionProductGroup> ApplicationSubmissionProductGroups { get; set; }
    public virtual DbSet<ApplicationWorkflowTask> ApplicationWorkflowTasks { get; set; }
    public virtual DbSet<ApplicationWorkflowCommandReceipt> ApplicationWorkflowCommandReceipts { get; set; }
    public virtual DbSet<ApplicationInternalAttachment> ApplicationInternalAttachments { get; set; }
    public virtual DbSet<SubmissionCounter> SubmissionCounters { get; set; }
    public virtual DbSet<AccessRequest> AccessRequests { get; set; }

    public virtual DbSet<EmailTemplateMapping> EmailTemplateMappings { get; set; }
    public virtual DbSet<EmailTemplateEditAudit> EmailTemplateEditAudits { get; set; }

    /// <summary>
    /// Outbox rows added to this set are written in the same SaveChanges transaction as the other
    /// changes made on the context.
    /// </summary>
    public virtual DbSet<OutboxMessage> OutboxMessages { get; set; }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Scans this persistence assembly for IEntityTypeConfiguration implementations and applies
        // each one to the model.
        modelBuilder.ApplyConfigurationsFromAssembly(typeof(CertContext).Assembly);

        // The AuditDbContext base implementation runs after the assembly's configurations have
        // been applied.
        base.OnModelCreating(modelBuilder);
    }
}
