/*
 * Converts project-related entities to and from their DTOs using static functions with no shared
 * state. ToProjectDtos looks up each project's historical control fees by project id and hands
 * them to ToProjectDto. ToProjectDto maps the project manager through ToEmployeeDto and each fee
 * through ToHistoricalControlFeeDto. Both approval collections on the result are set to null
 * rather than mapped. ToProject builds an entity from a create request, copying only the manager's
 * id.
 */
using BririNia.Application.Common.Contracts;
using BririNia.Application.Features.ControlFees;
using BririNia.Application.Features.Employees;
using BririNia.Application.Features.Lookup;
using BririNia.Application.Features.ProductApprovals;
using BririNia.Application.Features.Projects;
using BririNia.Domain.Model;
using BririNia.Domain.Utility;

namespace BririNia.Persistence.Features.Projects;

public static class ProjectMapper
{
    /// <summary>
    /// A null fee sequence becomes an empty list, so HistoricalControlFees is never null. A missing
    /// manager entity yields a null ProjectManager, but ProjectManagerId is still copied.
    /// </summary>
    public static ProjectDto ToProjectDto(Project project, IEnumerable<HistoricalControlFee>? historicalControlFees = null)
    {
        var projectManager = project.ProjectManager != null ? ToEmployeeDto(project.ProjectManager) : null;

        return new ProjectDto
        {
            Id = project.Id,
            Number = project.Number,
            Name = project.Name,
            Comment = project.Comment,
            ProjectManager = projectManager,
            ProjectManagerId = project.ProjectManagerId,
            ControlFee = project.ControlFee,
            HistoricalControlFees = (historicalControlFees ?? Enumerable.Empty<HistoricalControlFee>())
                .Select(ToHistoricalControlFeeDto)
                .ToList(),
            InitialProjectApprovals = null,
            ControlProjectApprovals = null
        };
    }

    /// <summary>
    /// Projects with no entry in the dictionary get an empty fee list. For example, for projects 1
    /// and 2 and a dictionary holding only key 1, project 2 gets no historical fees. The dictionary
    /// itself must not be null.
    /// </summary>
    public static List<ProjectDto> ToProjectDtos(IEnumerable<Project> projects, IReadOnlyDictionary<int, List<HistoricalControlFee>> historicalControlFeesByProjectId)
    {
        return projects
            .Select(project => ToProjectDto(project, historicalControlFeesByProjectId.GetValueOrDefault(project.Id) ?? new List<HistoricalControlFee>()))
            .ToList();
    }

    /// <summary>
    /// Id is not set and keeps its default. The manager is linked only by ProjectManagerId, with no
    /// employee entity attached.
    /// </summary>
    public static Project ToProject(ProjectCreateDto projectDto)
    {
        return new Project
        {
            Number = projectDto.Number,
            Name = projectDto.Name,
            Comment = projectDto.Comment,
            ProjectManagerId = projectDto.ProjectManagerId,
            ControlFee = projectDto.ControlFee
        };
    }

    public static HistoricalControlFeeDto ToHistoricalControlFeeDto(HistoricalControlFee historicalControlFee)
    {
        return new HistoricalControlFeeDto
        {
            Id = historicalControlFee.Id,
            ProjectId = historicalControlFee.ProjectId,
            ControlFee = historicalControlFee.ControlFee,
            ValidToDate = historicalControlFee.ValidToDate
        };
    }

    /// <summary>
    /// Id and ProjectId are copied as given, unlike ToProject, which leaves Id unset.
    /// </summary>
    public static HistoricalControlFee ToHistoricalControlFee(HistoricalControlFeeDto historicalControlFeeDto)
    {
        return new HistoricalControlFee
        {
            Id = historicalControlFeeDto.Id,
            ProjectId = historicalControlFeeDto.ProjectId,
            ControlFee = historicalControlFeeDto.ControlFee,
            ValidToDate = historicalControlFeeDto.ValidToDate
        };
    }

    /// <summary>
    /// The enum id is exposed to callers as its underlying integer value.
    /// </summary>
    public static ApprovalTypeDto ToApprovalTypeDto(ApprovalType approvalType)
    {
        return new ApprovalTypeDto
        {
            Id = MapApprovalTypeIdToInt(approvalType.Id),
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
    /// Nullable source values are flattened: a missing group or a null email becomes an empty
    /// string, and a null FormerEmployee becomes false. CompanyName is always empty here.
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

    private static int MapApprovalTypeIdToInt(ApprovalTypeId id)
    {
        return (int)id;
    }
}
