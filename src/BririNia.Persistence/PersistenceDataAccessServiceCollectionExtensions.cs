/*
 * Maps the application layer's query, repository and helper interfaces to their persistence
 * implementations in Microsoft dependency injection. Each registration uses a scoped lifetime, so
 * a consumer gets one instance per DI scope. Where one concrete class serves several interfaces,
 * the class is registered on its own first, and each interface is then resolved through it, so all
 * of those interfaces share that one instance within a scope. The method returns the collection it
 * was given, so it can be chained with other registration calls.
 */
using BririNia.Application.Authentication;
using BririNia.Application.Common.Outbox;
using BririNia.Application.Common.Transactions;
using BririNia.Application.Features.AccessRequests;
using BririNia.Application.Features.Addresses;
using BririNia.Application.Features.Admin;
using BririNia.Application.Features.AdminDiagnostics;
using BririNia.Application.Features.Applications;
using BririNia.Application.Features.Applications.ApprovalHandoff;
using BririNia.Application.Features.Applications.FollowUp;
using BririNia.Application.Features.Applications.PersonApplications;
using BririNia.Application.Features.Applications.Workflow;
using BririNia.Application.Features.ApprovalDisciplines;
using BririNia.Application.Features.ApprovalSnapshots;
using BririNia.Application.Features.AuditEvents;
using BririNia.Application.Features.Companies;
using BririNia.Application.Features.ControlFees;
using BririNia.Application.Features.Dashboard;
using BririNia.Application.Features.Documents;
using BririNia.Application.Features.Employees;
using BririNia.Application.Features.FollowUps;
using BririNia.Application.Features.GridViewTemplates;
using BririNia.Application.Features.Lookup;
using BririNia.Application.Features.Notifications;
using BririNia.Application.Features.PersonApprovals;
using BririNia.Application.Features.Persons;
using BririNia.Application.Features.ProductApprovals;
using BririNia.Application.Features.ProductApprovals.ApprovalControl;
using BririNia.Application.Features.ProductGroups;
using BririNia.Application.Features.Projects;
using BririNia.Application.Features.Reports;
using BririNia.Application.Features.RevisionChecklists;
using BririNia.Application.Features.Users;
using BririNia.Application.Storage;
using BririNia.Persistence.Authentication;
using BririNia.Persistence.DataAccess;
using BririNia.Persistence.DataAccess.Common;
using BririNia.Persistence.DataAccess.Features.Applications.ApprovalHandoff;
using BririNia.Persistence.Features.AccessRequests;
using BririNia.Persistence.Features.Addresses;
using BririNia.Persistence.Features.Admin;
using BririNia.Persistence.Features.AdminDiagnostics;
using BririNia.Persistence.Features.Applications;
using BririNia.Persistence.Features.Applications.FollowUp;
using BririNia.Persistence.Features.Applications.PersonApplications;
using BririNia.Persistence.Features.Applications.Workflow;
using BririNia.Persistence.Features.ApprovalDisciplines;
using BririNia.Persistence.Features.ApprovalSnapshots;
using BririNia.Persistence.Features.AuditEvents;
using BririNia.Persistence.Features.Companies;
using BririNia.Persistence.Features.ControlFees;
using BririNia.Persistence.Features.Dashboard;
using BririNia.Persistence.Features.Documents;
using BririNia.Persistence.Features.Employees;
using BririNia.Persistence.Features.FollowUps;
using BririNia.Persistence.Features.GridViewTemplates;
using BririNia.Persistence.Features.Lookup;
using BririNia.Persistence.Features.PersonApprovals;
using BririNia.Persistence.Features.Persons;
using BririNia.Persistence.Features.ProductApprovals;
using BririNia.Persistence.Features.ProductApprovals.ApprovalControl;
using BririNia.Persistence.Features.ProductGroups;
using BririNia.Persistence.Features.Projects;
using BririNia.Persistence.Features.Reports;
using BririNia.Persistence.Features.RevisionChecklists;
using BririNia.Persistence.Features.Users;
using BririNia.Persistence.Reliability;
using Microsoft.Extensions.DependencyInjection;

namespace BririNia.Persistence;

/// <summary>
/// Internal, so only this assembly, or assemblies it grants internal access to, can call the
/// registration method. The class holds no state.
/// </summary>
internal static class PersistenceDataAccessServiceCollectionExtensions
{
    /// <summary>
    /// Nothing is resolved while this runs. The forwarding factories below run later, the first
    /// time a consumer in a scope asks for that interface. So their position relative to the
    /// concrete registration does not matter, as long as the concrete class is registered before
    /// the provider is built. Calling this twice adds every mapping twice: Microsoft DI then
    /// returns the last one for a single resolution and both for IEnumerable resolution.
    /// </summary>
    internal static IServiceCollection AddPersistenceDataAccessRegistrations(this IServiceCollection services)
    {
        // These support transactional outbox publishing from any feature workflow.
        services.AddScoped<IOutboxWriter, OutboxWriter>();

        // Scoped services like this one must be resolved inside a scope such as a request.
        // Resolving them from the root provider keeps the instance alive for the provider's
        // lifetime, or throws when scope validation is on.
        services.AddScoped<IAuthorizationEmployeeLookup, AuthorizationEmployeeLookup>();

        services.AddScoped<IDocumentMigrationOwnershipRepository, DocumentMigrationOwnershipRepository>();

        services.AddScoped<IAddressTypeQuery, AddressTypeQuery>();
        services.AddScoped<IAddressRepository, AddressRepository>();

        services.AddScoped<IAdditionalEmailRecipientQuery, AdditionalEmailRecipientQuery>();
        services.AddScoped<IAdditionalEmailRecipientRepository, AdditionalEmailRecipientRepository>();

        // Application registrations mix read queries, repositories and "facts" types. Because each
        // is scoped, a handler taking several of them in one request gets one instance of each for
        // that request.
        services.AddScoped<IApplicationSubmissionMutationFacts, ApplicationSubmissionMutationFacts>();
        services.AddScoped<IApplicationReviewWorkflowRepository, ApplicationReviewWorkflowRepository>();
        services.AddScoped<IApplicationApprovalPrefillQuery, ApplicationApprovalPrefillQuery>();
        services.AddScoped<IApplicationFileReferenceQuery, ApplicationFileReferenceQuery>();
        services.AddScoped<IApplicantAccountRepository, ApplicantAccountRepository>();
        services.AddScoped<IApplicationInternalFileQuery, ApplicationInternalFileQuery>();
        services.AddScoped<IPersonApplicationReferenceQuery, PersonApplicationReferenceQuery>();
        // The implementation name differs from the interface name: consumers of
        // IApplicationWorkflowQuery receive ApplicationWorkQueueQuery.
        services.AddScoped<IApplicationWorkflowQuery, ApplicationWorkQueueQuery>();
        services.AddScoped<IApplicationWorkflowReferenceQuery, ApplicationWorkflowReferenceQuery>();
        services.AddScoped<IApplicationApprovalHandoffGate, ApplicationApprovalHandoffGate>();

        services.AddScoped<IAccessRequestQuery, AccessRequestQuery>();
        services.AddScoped<IAccessRequestRepository, AccessRequestRepository>();

        services.AddScoped<IPersonDiagnosticsQuery, PersonDiagnosticsQuery>();

        services.AddScoped<IApprovalDisciplineQuery, ApprovalDisciplineQuery>();
        services.AddScoped<IApprovalDisciplineRepository, ApprovalDisciplineRepository>();

        services.AddScoped<IApprovalSnapshotQuery, ApprovalSnapshotQuery>();

        services.AddScoped<IAuditEventListQuery, AuditEventListQuery>();
        services.AddScoped<IPersonApprovalAuditHistoryQuery, PersonApprovalAuditHistoryQuery>();

        // Another name mismatch: ICompanyReadModel is served by CompanyQuery.
        services.AddScoped<ICompanyReadModel, CompanyQuery>();
        services.AddScoped<ICompanyProductsByProducerQuery, CompanyProductsByProducerQuery>();

        services.AddScoped<IControlFeeQuery, ControlFeeQuery>();
        services.AddScoped<IControlFeeRepository, ControlFeeRepository>();

        services.AddScoped<IDashboardHomeQuery, DashboardHomeQuery>();
        services.AddScoped<IProjectLeaderDashboardHomeQuery, ProjectLeaderDashboardHomeQuery>();
        services.AddScoped<IProjectLeaderRevisionListQuery, ProjectLeaderRevisionListQuery>();
        services.AddScoped<IProjectLeaderRecentActivityQuery, ProjectLeaderRecentActivityQuery>();
        services.AddScoped<IHeadOfResearchDashboardHomeQuery, HeadOfResearchDashboardHomeQuery>();
        services.AddScoped<ISicDashboardHomeQuery, SicDashboardHomeQuery>();
        services.AddScoped<IPersonCertificationDashboardHomeQuery, PersonCertificationDashboardHomeQuery>();

        services.AddScoped<IApprovalDocumentListQuery, ApprovalDocumentListQuery>();
        services.AddScoped<IApprovalDocumentStorageContextQuery, ApprovalDocumentStorageContextQuery>();
        services.AddScoped<IPublishedDocumentQuery, PublishedDocumentQuery>();
        services.AddScoped<IPublishedDocumentMetadataRepository, PublishedDocumentMetadataRepository>();
        services.AddScoped<IDocumentUrlRepository, DocumentUrlRepository>();
        services.AddScoped<IPublishedDocumentDeletionRepository, PublishedDocumentDeletionRepository>();

        services.AddScoped<IEmployeeListQuery, EmployeeListQuery>();
        services.AddScoped<IEmployeeDetailsQuery, EmployeeDetailsQuery>();
        services.AddScoped<IEmployeeRelationshipQuery, EmployeeRelationshipQuery>();
        services.AddScoped<IEmployeeRepository, EmployeeRepository>();

        services.AddScoped<IFollowUpReferenceQuery, FollowUpReferenceQuery>();
        services.AddScoped<IFollowUpMutationRepository, FollowUpMutationRepository>();
        services.AddScoped<IFollowUpScheduleQuery, FollowUpScheduleQuery>();
        services.AddScoped<IFollowUpBulkCreationRepository, FollowUpBulkCreationRepository>();
        services.AddScoped<IFollowUpBulkUpdateQuery, FollowUpBulkUpdateQuery>();
        services.AddScoped<IFollowUpBulkUpdateRepository, FollowUpBulkUpdateRepository>();

        services.AddScoped<IGridViewTemplateListQuery, GridViewTemplateListQuery>();
        services.AddScoped<IGridViewTemplateMutationFacts, GridViewTemplateMutationFacts>();
        services.AddScoped<IGridViewTemplateRepository, GridViewTemplateRepository>();

        services.AddScoped<ILookupQuery, LookupQuery>();
        services.AddScoped<IScopeRepository, ScopeRepository>();

        services.AddScoped<IPersonApprovalListQuery, PersonApprovalListQuery>();
        services.AddScoped<IPersonApprovalDetailsQuery, PersonApprovalDetailsQuery>();
        services.AddScoped<IPersonApprovalNotificationQuery, PersonApprovalNotificationQuery>();
        services.AddScoped<IPersonApprovalMutationFacts, PersonApprovalMutationFacts>();
        services.AddScoped<IPersonApprovalRepository, PersonApprovalRepository>();
        services.AddScoped<IPersonApprovalNumberQuery, PersonApprovalNumberQuery>();
        services.AddScoped<IPersonApprovalHistoryIdentityQuery, PersonApprovalHistoryIdentityQuery>();
        services.AddScoped<IPersonApprovalNumberRegistry, PersonApprovalNumberRegistry>();

        services.AddScoped<IPersonListQuery, PersonListQuery>();
        services.AddScoped<IPersonDetailsQuery, PersonDetailsQuery>();
        services.AddScoped<IPersonRelationshipQuery, PersonRelationshipQuery>();
        services.AddScoped<IPersonMutationFacts, PersonMutationFacts>();
        services.AddScoped<IPersonRepository, PersonRepository>();
        services.AddScoped<IPersonPhotoQuery, PersonPhotoQuery>();
        services.AddScoped<IPersonPhotoRepository, PersonPhotoRepository>();

        services.AddScoped<IApprovalCoverageQuery, ApprovalCoverageQuery>();
        services.AddScoped<IApprovalCoverageRepository, ApprovalCoverageRepository>();
        services.AddScoped<IApprovalDuplicateQuery, ApprovalDuplicateQuery>();
        services.AddScoped<IApprovalDuplicateRepository, ApprovalDuplicateRepository>();
        services.AddScoped<IProductApprovalGtinQuery, ProductApprovalGtinQuery>();
        services.AddScoped<IProductApprovalGtinRepository, ProductApprovalGtinRepository>();
        services.AddScoped<IProductApprovalNobbQuery, ProductApprovalNobbQuery>();
        services.AddScoped<IProductApprovalNobbRepository, ProductApprovalNobbRepository>();
        services.AddScoped<IProductApprovalNrfQuery, ProductApprovalNrfQuery>();
        services.AddScoped<IProductApprovalNrfRepository, ProductApprovalNrfRepository>();
        services.AddScoped<IProductApprovalPublishedDocumentsQuery, ProductApprovalPublishedDocumentsQuery>();

        services.AddScoped<IProductApprovalsByStandardQuery, ProductApprovalsByStandardQuery>();

        // Forwarding pattern: the concrete class is registered alone, and the interface factory
        // fetches it from the same provider. In one scope, code asking for
        // ProductApprovalDetailsQuery and code asking for IProductApprovalDetailsQuery receive the
        // same object. Mapping the interface straight to the class with AddScoped<I, T> would
        // instead create a second, separate instance.
        services.AddScoped<ProductApprovalDetailsQuery>();
        services.AddScoped<IProductApprovalDetailsQuery>(provider => provider.GetRequiredService<ProductApprovalDetailsQuery>());

        services.AddScoped<IApprovalControlQuery, ApprovalControlQuery>();

        // This concrete registration is also the source for IRevisionChecklistAccessQuery further
        // down. Removing it makes both forwarding factories throw InvalidOperationException from
        // GetRequiredService when resolved.
        services.AddScoped<ProductApprovalRevisionPortfolioQuery>();
        services.AddScoped<IProductApprovalRevisionPortfolioQuery>(provider => provider.GetRequiredService<ProductApprovalRevisionPortfolioQuery>());
        services.AddScoped<IUpdateProductApprovalRevisionPortfolioRepository, UpdateProductApprovalRevisionPortfolioRepository>();

        // One lifecycle repository backs three interfaces: notification candidates, notification
        // state writes and expiry. Each factory returns the single scoped instance, so a workflow
        // that reads candidates and then writes notification state in the same scope works against
        // one object, not three.
        services.AddScoped<ProductApprovalLifecycleRepository>();
        services.AddScoped<IProductApprovalNotificationCandidateQuery>(provider => provider.GetRequiredService<ProductApprovalLifecycleRepository>());
        services.AddScoped<IProductApprovalNotificationStateWriter>(provider => provider.GetRequiredService<ProductApprovalLifecycleRepository>());
        services.AddScoped<IProductApprovalExpiryRepository>(provider => provider.GetRequiredService<ProductApprovalLifecycleRepository>());

        // One number service backs both allocation and number hints. Within a scope, an allocation
        // and a hint lookup therefore go through the same instance.
        services.AddScoped<ProductApprovalNumberService>();
        services.AddScoped<IApprovalNumberAllocator>(provider => provider.GetRequiredService<ProductApprovalNumberService>());
        services.AddScoped<IProductApprovalNumberHintQuery>(provider => provider.GetRequiredService<ProductApprovalNumberService>());
        // These two have no interface mapping here, so consumers must take
        // ProductApprovalNumberGuard and ProductApprovalValidToExtensionWriter as concrete
        // constructor parameters to receive them.
        services.AddScoped<ProductApprovalNumberGuard>();
        services.AddScoped<ProductApprovalValidToExtensionWriter>();

        services.AddScoped<IProductStandardQuery, ProductStandardQuery>();
        services.AddScoped<IProductStandardRepository, ProductStandardRepository>();

        services.AddScoped<IProductGroupQuery, ProductGroupQuery>();
        services.AddScoped<IProductGroupRepository, ProductGroupRepository>();
        services.AddScoped<IProductGroupApprovalUsageQuery, ProductGroupApprovalUsageQuery>();
        services.AddScoped<IProductGroupCategorySummaryQuery, ProductGroupCategorySummaryQuery>();

        services.AddScoped<IProjectListQuery, ProjectListQuery>();
        services.AddScoped<IProjectDetailsQuery, ProjectDetailsQuery>();
        services.AddScoped<IProjectApprovalRelationshipQuery, ProjectApprovalRelationshipQuery>();
        services.AddScoped<IProjectMutationFacts, ProjectMutationFacts>();
        services.AddScoped<IProjectRepository, ProjectRepository>();

        services.AddScoped<IPendingReportsQuery, PendingReportsQuery>();
        services.AddScoped<IApprovalYearReportQuery, ApprovalYearReportQuery>();
        services.AddScoped<IAvailableReportYearsQuery, AvailableReportYearsQuery>();
        services.AddScoped<IDashboardApprovalSeriesQuery, DashboardApprovalSeriesQuery>();
        services.AddScoped<ILatestPublishedApprovalQuery, LatestPublishedApprovalQuery>();
        services.AddScoped<IDashboardExpiringPersonApprovalQuery, DashboardExpiringPersonApprovalQuery>();

        // RevisionChecklistRepository serves querying, mutation and deletion staging through one
        // scoped instance. Staged deletions and later mutations in the same scope therefore reach
        // the same object.
        services.AddScoped<RevisionChecklistRepository>();
        services.AddScoped<IRevisionChecklistQuery>(provider => provider.GetRequiredService<RevisionChecklistRepository>());
        services.AddScoped<IRevisionChecklistMutationRepository>(provider => provider.GetRequiredService<RevisionChecklistRepository>());
        services.AddScoped<IRevisionChecklistDeletionStagingRepository>(provider => provider.GetRequiredService<RevisionChecklistRepository>());

        // Entry reads and entry writes share one RevisionChecklistEntryRepository per scope
        // through the same forwarding shape.
        services.AddScoped<RevisionChecklistEntryRepository>();
        services.AddScoped<IRevisionChecklistEntryQuery>(provider => provider.GetRequiredService<RevisionChecklistEntryRepository>());
        services.AddScoped<IRevisionChecklistEntryRepository>(provider => provider.GetRequiredService<RevisionChecklistEntryRepository>());

        services.AddScoped<IHolderChecklistMessageNotificationRepository, HolderChecklistMessageNotificationRepository>();
        services.AddScoped<IRevisionChecklistStateRepository, RevisionChecklistStateRepository>();
        // Checklist access checks are answered by the revision portfolio query registered above,
        // not by a checklist class. In one scope, this interface,
        // IProductApprovalRevisionPortfolioQuery and the concrete
        // ProductApprovalRevisionPortfolioQuery all resolve to the same instance.
        services.AddScoped<IRevisionChecklistAccessQuery>(provider => provider.GetRequiredService<ProductApprovalRevisionPortfolioQuery>());

        // The template repository backs three interfaces, including
        // IRevisionPortfolioChecklistQuery, which is served by template storage rather than by the
        // portfolio query.
        services.AddScoped<RevisionChecklistTemplateRepository>();
        services.AddScoped<IRevisionChecklistTemplateQuery>(provider => provider.GetRequiredService<RevisionChecklistTemplateRepository>());
        services.AddScoped<IRevisionChecklistTemplateRepository>(provider => provider.GetRequiredService<RevisionChecklistTemplateRepository>());
        services.AddScoped<IRevisionPortfolioChecklistQuery>(provider => provider.GetRequiredService<RevisionChecklistTemplateRepository>());

        // Maps the current user to an employee record. Being scoped, it is resolved once per
        // scope, so every consumer in a request shares the same instance.
        services.AddScoped<ICurrentUserEmployeeQuery, CurrentUserEmployeeQuery>();

        // Unit of work has the same scoped lifetime as the repositories. A handler resolving it
        // together with repositories in one scope gets a single EfUnitOfWork for that scope.
        services
            .AddScoped<IUnitOfWork, EfUnitOfWork>();
        // Returns the same collection instance, so the caller can keep chaining registrations.
        return services;
    }
}
