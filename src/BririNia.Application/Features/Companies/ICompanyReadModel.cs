/*
 * Read access to companies in several shapes: full lists, list-page rows, one paged and filtered
 * page, a CSV export, simple rows, an audit lookup and one company by id. The export takes the
 * same parameters as the paged query, so one set of search, tab, sort and filter values can
 * describe both.
 */
namespace BririNia.Application.Features.Companies;

public interface ICompanyReadModel
{
    Task<List<CompanyListDto>> GetAllAsync(bool includeInactive = false, string? search = null, CancellationToken cancellationToken = default);
    Task<List<CompanyListPageDto>> GetListAsync(bool includeInactive, string? search, CancellationToken cancellationToken);
    Task<List<CompanyListPageDto>> GetCompaniesForListPageAsync(string search = "", bool includeInactive = false, CancellationToken cancellationToken = default);
    Task<CompanyListPageResultDto> GetCompaniesListPageAsync(CompanyListPageParams parameters, CancellationToken cancellationToken = default);
    Task<byte[]> ExportCompaniesCsvAsync(CompanyListPageParams parameters, CancellationToken cancellationToken = default);
    Task<List<CompanyListSimpleDto>> GetCompaniesSimpleAsync(string search = "", bool includeInactive = false, CancellationToken cancellationToken = default);
    Task<List<CompanySimpleDto>> GetCompanyAuditLookupAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Nullable, so callers handle an unknown company id.
    /// </summary>
    Task<CompanyDto?> GetAsync(int id, CancellationToken cancellationToken);
}
