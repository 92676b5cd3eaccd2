#pragma warning disable CS8603, CS8604, CS8625 // Possible null reference argument

using BririNia.Application.Common.ListPages;
using BririNia.Application.Features.Companies;
using BririNia.Persistence.DataAccess.Common.ListPages;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.Companies;

public sealed partial class CompanyQuery : ICompanyReadModel
{
    private static List<CompanyListFilter> NormalizeCompanyListFilters(List<CompanyListFilter> filters)
    {
        return filters
            .Select(filter => new CompanyListFilter
            {
                Field = filter.Field,
                Operator = filter.Operator,
                Value = ListPageQueryHelpers.NormalizeFilterValue(filter.Value)
            })
            .ToList();
    }

    private static IQueryable<CompanyListPageDto> ApplyCompanyStatusTab(
        IQueryable<CompanyListPageDto> query,
        CompanyListStatusTab statusTab)
    {
        return statusTab switch
        {
            CompanyListStatusTab.Deleted => query.Where(company => !company.IsActive),
            CompanyListStatusTab.Unused => query.Where(company =>
                company.IsActive
                && (company.ContactCount ?? 0) == 0
                && (company.ApprovalCount ?? 0) == 0
                && (company.ProductCount ?? 0) == 0),
            _ => query.Where(company => company.IsActive)
        };
    }

    private static IQueryable<CompanyListPageDto> ApplyCompanyQuickSearch(IQueryable<CompanyListPageDto> query, string search)
    {
        var tokens = ListPageQueryHelpers.SplitSearchTokens(search);
        foreach (var token in tokens)
        {
            query = query.Where(company =>
                (company.OrgNumber != null && company.OrgNumber.Contains(token))
                || (company.Name != null && company.Name.Contains(token))
                || (company.Country != null && company.Country.Contains(token)));
        }

        return query;
    }

    private static IQueryable<CompanyListPageDto> ApplyCompanyColumnFilters(
        IQueryable<CompanyListPageDto> query,
        IReadOnlyCollection<CompanyListFilter> filters)
    {
        foreach (var filter in filters)
        {
            query = filter.Field switch
            {
                CompanyListFilterField.Name => ListPageQueryHelpers.ApplyTextFilter(query, filter.Operator, filter.Value, company => company.Name),
                CompanyListFilterField.OrgNumber => ListPageQueryHelpers.ApplyTextFilter(query, filter.Operator, filter.Value, company => company.OrgNumber),
                CompanyListFilterField.Country => ListPageQueryHelpers.ApplyTextFilter(query, filter.Operator, filter.Value, company => company.Country),
                CompanyListFilterField.ContactCount => ListPageQueryHelpers.ApplyNumberFilter(query, filter.Operator, filter.Value, company => company.ContactCount),
                CompanyListFilterField.ApprovalCount => ListPageQueryHelpers.ApplyNumberFilter(query, filter.Operator, filter.Value, company => company.ApprovalCount),
                CompanyListFilterField.ValidApprovalCount => ListPageQueryHelpers.ApplyNumberFilter(query, filter.Operator, filter.Value, company => company.ValidApprovalCount),
                CompanyListFilterField.ProductCount => ListPageQueryHelpers.ApplyNumberFilter(query, filter.Operator, filter.Value, company => company.ProductCount),
                _ => query
            };
        }

        return query;
    }

    private static IOrderedQueryable<CompanyListPageDto> ApplyCompanySort(
        IQueryable<CompanyListPageDto> query,
        CompanyListSortField sortField,
        bool sortDescending)
    {
        return sortField switch
        {
            CompanyListSortField.OrgNumber => ListPageQueryHelpers.ApplySort(query, company => company.OrgNumber ?? string.Empty, sortDescending, company => company.Id),
            CompanyListSortField.Country => ListPageQueryHelpers.ApplySort(query, company => company.Country ?? string.Empty, sortDescending, company => company.Id),
            CompanyListSortField.ContactCount => ListPageQueryHelpers.ApplySort(query, company => company.ContactCount ?? 0, sortDescending, company => company.Id),
            CompanyListSortField.ApprovalCount => ListPageQueryHelpers.ApplySort(query, company => company.ApprovalCount ?? 0, sortDescending, company => company.Id),
            CompanyListSortField.ValidApprovalCount => ListPageQueryHelpers.ApplySort(query, company => company.ValidApprovalCount ?? 0, sortDescending, company => company.Id),
            CompanyListSortField.ProductCount => ListPageQueryHelpers.ApplySort(query, company => company.ProductCount ?? 0, sortDescending, company => company.Id),
            _ => ListPageQueryHelpers.ApplySort(query, company => company.Name ?? string.Empty, sortDescending, company => company.Id)
        };
    }

    public async Task<List<CompanySimpleDto>> GetCompanyAuditLookupAsync(CancellationToken cancellationToken = default)
    {
        return await _dbContext.Companies
            .AsNoTracking()
            .OrderBy(c => c.Name)
            .Select(c => new CompanySimpleDto { Id = c.Id, Name = c.Name ?? string.Empty })
            .ToListAsync(cancellationToken);
    }
    public async Task<CompanyDto> GetCompanyAsync(int id, CancellationToken cancellationToken = default)
    {
        return await _dbContext.Companies
            .Where(c => c.Id == id)
            .Select(c => new CompanyDto
            {
                Id = c.Id,
                Name = c.Name ?? string.Empty,
                OrgNumber = c.OrgNumber ?? string.Empty,
                IsActive = c.IsActive,
                CompanyAddress = c.CompanyAdresses
                    .Where(a => a.IsActive)
                    .OrderByDescending(a => a.IsMainAddress)
                    .Select(a => new CompanyAddressDto
                    {
                        Id = a.Id,
                        Address = a.Adress,
                        PostalCode = a.Postnummer,
                        City = a.Poststed,
                        Country = a.Land,
                        IsMainAddress = a.IsMainAddress,
                        IsActive = a.IsActive,
                        CreatedByUser = a.CreatedByUser,
                        CreatedAt = a.CreatedAt,
                        ModifiedByUser = a.ModifiedByUser,
                        ModifiedAt = a.ModifiedAt
                    }).ToList(),
                CreatedByUser = c.CreatedByUser,
                CreatedAt = c.CreatedAt,
                ModifiedByUser = c.ModifiedByUser,
                ModifiedAt = c.ModifiedAt
            })
            .SingleOrDefaultAsync(cancellationToken);
    }

    private static readonly IReadOnlyCollection<ListPageCsvExportColumn<CompanyListPageDto>> CsvColumns =
    [
        new ListPageCsvExportColumn<CompanyListPageDto>("orgNumber", "Org.nr", company => company.OrgNumber),
        new ListPageCsvExportColumn<CompanyListPageDto>("name", "Name", company => company.Name),
        new ListPageCsvExportColumn<CompanyListPageDto>("country", "Land", company => company.Country),
        new ListPageCsvExportColumn<CompanyListPageDto>("contactCount", "Kontakter", company => company.ContactCount?.ToString(System.Globalization.CultureInfo.InvariantCulture)),
        new ListPageCsvExportColumn<CompanyListPageDto>("approvalCount", "Innehaver", company => company.ApprovalCount?.ToString(System.Globalization.CultureInfo.InvariantCulture)),
        new ListPageCsvExportColumn<CompanyListPageDto>("validApprovalCount", "Innehaver av gyldige", company => company.ValidApprovalCount?.ToString(System.Globalization.CultureInfo.InvariantCulture)),
        new ListPageCsvExportColumn<CompanyListPageDto>("productCount", "Produsent", company => company.ProductCount?.ToString(System.Globalization.CultureInfo.InvariantCulture))
    ];

}
