/*
 * Read-side employee list queries. Each method takes an includeFormerEmployees flag that decides
 * whether former employees are returned.
 */
namespace BririNia.Application.Features.Employees;

public interface IEmployeeListQuery
{
    Task<List<EmployeeListDto>> GetEmployeeListAsync(string search, bool includeFormerEmployees = false, CancellationToken cancellationToken = default);
    Task<List<EmployeeListDto>> GetRevisionOfficerCandidatesAsync(bool includeFormerEmployees = false, int? headOfResearchId = null, CancellationToken cancellationToken = default);
    Task<List<EmployeeListWithCountDto>> GetEmployeeListWithCountAsync(string search, bool includeFormerEmployees = false, CancellationToken cancellationToken = default);
    /// <summary>
    /// Unlike the list methods above, this one defaults to including former employees.
    /// </summary>
    Task<List<EmployeeListWithGroupDto>> GetResearchersForHeadOfResearchAsync(int id, bool includeFormerEmployees = true, CancellationToken cancellationToken = default);
    /// <summary>
    /// This method and the next give the flag no default, so every caller must choose a value.
    /// </summary>
    Task<List<HeadOfResearchListDto>> GetHeadOfResearchListAsync(string search, bool includeFormerEmployees, CancellationToken cancellationToken = default);
    Task<List<HeadOfResearchListDto>> GetProjectLeaderListAsync(string search, bool includeFormerEmployees, CancellationToken cancellationToken = default);
}
