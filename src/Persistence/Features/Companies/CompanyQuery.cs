using BririNia.Application.Common.ListPages;
using BririNia.Application.Features.Companies;
using BririNia.Domain.Model;
using Microsoft.EntityFrameworkCore;
using BririNia.Persistence.DataAccess.Common.ListPages;
using BririNia.Persistence.Model;

namespace BririNia.Persistence.Features.Companies;

public sealed partial class CompanyQuery(
    CertContext dbContext,
    TimeProvider timeProvider) : ICompanyReadModel
{
    private readonly CertContext _dbContext = dbContext;
    private readonly TimeProvider _timeProvider = timeProvider;

    public async Task<List<CompanyListDto>> GetCompaniesAsync(
        string search = "",
        bool includeInactive = false,
        CancellationToken cancellationToken = default)
    {
        if (search == "*")
            search = "";
        var companies = _dbContext.Companies
            .AsNoTracking()
            .AsSplitQuery()
            .Include(c => c.Representatives)
            .Include(c => c.Approvals)
            .Include(c => c.Registrations)
            .Where(c => includeInactive || c.IsActive);

        if (!string.IsNullOrEmpty(search))
            companies = companies.Where(c =>
                (c.OrgNumber != null && EF.Functions.Like(c.OrgNumber, $"%{search}%")) ||
                (c.Name != null && EF.Functions.Like(c.Name, $"%{search}%")));

        return await companies
            .OrderBy(c => c.Name)
            .Select(c => new CompanyListDto
            {
                Id = c.Id,
                Name = c.Name,
                OrgNumber = c.OrgNumber,
                IsActive = c.IsActive,
                Representatives = c.Representatives.ToList(),
                Approvals = c.Approvals.ToList(),
                ApprovedProductCount = _dbContext.Products
                    .Where(p => p.CurrentValidApproval != null && p.CurrentValidApproval.CompanyId == c.Id)
                    .Count(),
                ProductCount = c.Registrations.Count(),
                ProductNames = c.Registrations.Select(r => r.Product.GenericName).ToList(),
                ProductTypeIds = c.Registrations.Select(r => r.Product.ProductTypeReference).ToList(),
                RegistrationIds = c.Registrations.Select(r => r.Id).ToList()
            })
            .ToListAsync(cancellationToken);
    }

    public async Task<List<CompanyListPageDto>> GetCompaniesForListPageAsync(
        string search = "",
        bool includeInactive = false,
        CancellationToken cancellationToken = default)
    {
        var result = await GetCompaniesListPageAsync(new CompanyListPageParams
        {
            Search = search,
            IncludeInactive = includeInactive,
            PageSize = int.MaxValue
        }, cancellationToken);

        return result.Rows.ToList();
    }

    public async Task<CompanyListPageResultDto> GetCompaniesListPageAsync(
        CompanyListPageParams parameters,
        CancellationToken cancellationToken = default)
    {
        var pageIndex = parameters.PageIndex;
        var pageSize = parameters.PageSize;
        var search = ListPageQueryHelpers.NormalizeSearch(parameters.Search);
        var sortDescending = parameters.SortDirection == ListPageSortDirection.Desc;
        var filters = NormalizeCompanyListFilters(parameters.Filters);
        var today = _timeProvider.GetLocalNow().DateTime;

        var baseQuery = BuildCompanyListPageQuery(today);

        var summary = new CompanyListPageSummaryDto
        {
            ActiveCount = await baseQuery.CountAsync(company => company.IsActive, cancellationToken),
            InactiveCount = await baseQuery.CountAsync(company => !company.IsActive, cancellationToken),
            ActiveWithoutRelationsCount = await baseQuery.CountAsync(
                company => company.IsActive &&
                    (company.ContactCount ?? 0) == 0 &&
                    (company.ApprovalCount ?? 0) == 0 &&
                    (company.ProductCount ?? 0) == 0,
                cancellationToken)
        };

        var query = ApplyCompanyStatusTab(baseQuery, parameters.StatusTab);
        query = ApplyCompanyQuickSearch(query, search);
        query = ApplyCompanyColumnFilters(query, filters);

        var totalCount = await query.CountAsync(cancellationToken);
        var rows = await ApplyCompanySort(query, parameters.SortField, sortDescending)
            .Skip(pageIndex * pageSize)
            .Take(pageSize)
            .ToListAsync(cancellationToken);

        return new CompanyListPageResultDto
        {
            Rows = rows,
            TotalCount = totalCount,
            PageIndex = pageIndex,
            PageSize = pageSize,
            Summary = summary
        };
    }

    public async Task<byte[]> ExportCompaniesCsvAsync(
        CompanyListPageParams parameters,
        CancellationToken cancellationToken = default)
    {
        var exportParameters = CloneParameters(parameters);
        exportParameters.PageIndex = 0;
        exportParameters.PageSize = int.MaxValue;

        var rows = await GetCompaniesListPageAsync(exportParameters, cancellationToken);
        return CompanyListPageCsvBuilder.Build(rows.Rows);
    }

    public async Task<List<CompanyListSimpleDto>> GetCompaniesSimpleAsync(
        string search = "",
        bool includeInactive = false,
        CancellationToken cancellationToken = default)
    {
        if (search == "*")
            search = "";
        search = search.Trim();
        var searchPattern = string.IsNullOrEmpty(search) ? "" : $"%{search}%";

        return await _dbContext.Companies
            .AsNoTracking()
            .Where(c => (includeInactive || c.IsActive) &&
                        (string.IsNullOrEmpty(search) ||
                         (c.OrgNumber != null && EF.Functions.Like(c.OrgNumber, searchPattern)) ||
                         (c.Name != null && EF.Functions.Like(c.Name, searchPattern))))
            .OrderBy(c => c.Name)
            .Select(c => new CompanyListSimpleDto
            {
                Id = c.Id,
                Name = c.Name,
                OrgNumber = c.OrgNumber,
                IsActive = c.IsActive
            })
            .ToListAsync(cancellationToken);
    }
}
