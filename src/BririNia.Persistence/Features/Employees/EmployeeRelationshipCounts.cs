/*
 * Holds six EF Core count expressions, each taking a CertContext and an employee id and counting
 * rows linked to that employee, plus one placeholder method per expression. Each placeholder's
 * ExpandsTo attribute names its matching rule field. A direct call to a placeholder always throws,
 * so it yields a count only once a query's expression tree has been rewritten to the named rule.
 */
using System.Linq.Expressions;
using BririNia.Persistence.DataAccess.Common;
using BririNia.Persistence.Model;

namespace BririNia.Persistence.Features.Employees;

/// <summary>
/// Per-employee relationship counts as queryable EF Core expression fragments, shared by the
/// employee overview projection (<see cref="BririNia.Application.Features.Employees.Queries.GetEmployeeOverviewQueryHandler"/>) and
/// the delete-blocker query (<see cref="BririNia.Application.Features.Employees.Queries.GetEmployeeDeleteBlockersQueryHandler"/>).
/// </summary>
internal static class EmployeeRelationshipCounts
{
    internal static readonly Expression<Func<CertContext, int, int>> ManagedProjectsRule = (context, employeeId) =>
        context.Projects.Count(project => project.ProjectManagerId == employeeId);

    /// <summary>
    /// Counts the employee's projects that at least one approval uses as its control project. Any
    /// makes a project used by three approvals count once.
    /// </summary>
    internal static readonly Expression<Func<CertContext, int, int>> ManagedControlProjectsRule = (context, employeeId) =>
        context.Projects.Count(project =>
            project.ProjectManagerId == employeeId
            && context.ProductApprovals.Any(approval => approval.ControlProjectId == project.Id));

    /// <summary>
    /// Counts approvals rather than projects, so two approvals sharing one managed control project
    /// add 2 here but 1 in ManagedControlProjectsRule.
    /// </summary>
    internal static readonly Expression<Func<CertContext, int, int>> ControlledApprovalsRule = (context, employeeId) =>
        context.ProductApprovals.Count(approval =>
            approval.ControlProject != null
            && approval.ControlProject.ProjectManagerId == employeeId);

    /// <summary>
    /// The null checks drop products that have no approval or whose approval has no control
    /// project.
    /// </summary>
    internal static readonly Expression<Func<CertContext, int, int>> ControlledProductsRule = (context, employeeId) =>
        context.Products.Count(product =>
            product.ProductApproval != null
            && product.ProductApproval.ControlProject != null
            && product.ProductApproval.ControlProject.ProjectManagerId == employeeId);

    internal static readonly Expression<Func<CertContext, int, int>> OfficerFollowUpsRule = (context, employeeId) =>
        context.FollowUps.Count(followUp => followUp.OfficerId == employeeId);

    /// <summary>
    /// Matches on HeadOfResearchId, so an employee whose HeadOfResearchId is their own id counts
    /// themself.
    /// </summary>
    internal static readonly Expression<Func<CertContext, int, int>> LedResearchersRule = (context, employeeId) =>
        context.Employees.Count(researcher => researcher.HeadOfResearchId == employeeId);

    /// <summary>
    /// The nameof in ExpandsTo ties the placeholder to its rule at compile time, so renaming the
    /// field cannot silently break the link.
    /// </summary>
    [ExpandsTo(nameof(ManagedProjectsRule))]
    internal static int ManagedProjects(CertContext context, int employeeId) =>
        throw QueryExpansion.PlaceholderCalled(nameof(EmployeeRelationshipCounts), nameof(ManagedProjects));

    [ExpandsTo(nameof(ManagedControlProjectsRule))]
    internal static int ManagedControlProjects(CertContext context, int employeeId) =>
        throw QueryExpansion.PlaceholderCalled(nameof(EmployeeRelationshipCounts), nameof(ManagedControlProjects));

    [ExpandsTo(nameof(ControlledApprovalsRule))]
    internal static int ControlledApprovals(CertContext context, int employeeId) =>
        throw QueryExpansion.PlaceholderCalled(nameof(EmployeeRelationshipCounts), nameof(ControlledApprovals));

    [ExpandsTo(nameof(ControlledProductsRule))]
    internal static int ControlledProducts(CertContext context, int employeeId) =>
        throw QueryExpansion.PlaceholderCalled(nameof(EmployeeRelationshipCounts), nameof(ControlledProducts));

    [ExpandsTo(nameof(OfficerFollowUpsRule))]
    internal static int OfficerFollowUps(CertContext context, int employeeId) =>
        throw QueryExpansion.PlaceholderCalled(nameof(EmployeeRelationshipCounts), nameof(OfficerFollowUps));

    /// <summary>
    /// Same pattern as the other placeholders. The nameof arguments keep the thrown error naming
    /// the current class and method.
    /// </summary>
    [ExpandsTo(nameof(LedResearchersRule))]
    internal static int LedResearchers(CertContext context, int employeeId) =>
        throw QueryExpansion.PlaceholderCalled(nameof(EmployeeRelationshipCounts), nameof(LedResearchers));
}
