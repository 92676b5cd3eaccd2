/*
 * Person lists with optional search that can include employees. The paged query and the CSV export
 * share PersonListPageParams.
 */
namespace BririNia.Application.Features.Persons;

public interface IPersonListQuery
{
    Task<List<PersonListDto>> GetPersons(string? search, bool includeEmployees = false, CancellationToken cancellationToken = default);
    Task<List<PersonListPageDto>> GetPersonsForListPage(string? search, bool includeEmployees = false, CancellationToken cancellationToken = default);
    Task<PersonListPageResultDto> GetPersonsListPageAsync(PersonListPageParams parameters, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns the CSV export as raw bytes rather than text.
    /// </summary>
    Task<byte[]> ExportPersonsCsvAsync(PersonListPageParams parameters, CancellationToken cancellationToken = default);
}
