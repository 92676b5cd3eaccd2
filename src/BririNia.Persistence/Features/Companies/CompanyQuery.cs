/*
 * Reads company data from the database context for lists, lookups, the detail view and CSV export,
 * with change tracking turned off on the company queries. The simple list methods keep active
 * companies (or all of them), match a trimmed search as a LIKE on org number or name, and order by
 * name. Per-company counts and the country label are worked out as correlated subqueries inside
 * the projection. The paged list path builds one projected query and computes a summary over it,
 * then narrows it by status tab, quick search and column filters before it counts, sorts and
 * pages. Export and the unpaged list page method reuse that path with an unbounded page size.
 */
#pragma warning disable CS8603, CS8604, CS8625 // Possible null reference argument

using BririNia.Application.Common.ListPages;
using BririNia.Application.Features.Companies;
using BririNia.Domain.Model;
using BririNia.Persistence.DataAccess.Common.ListPages;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.Companies;

public sealed partial class CompanyQuery(
    CertContext dbContext,
    TimeProvider? timeProvider = null) : ICompanyReadModel
{
    /// <summary>
    /// Shared by every query below; each method builds its own query from it and runs it before
    /// returning.
    /// </summary>
    private readonly CertContext _dbContext = dbContext;
    /// <summary>
    /// Falls back to the system clock when no provider is passed. Every "now" used to test approval
    /// validity is read from here as local time.
    /// </summary>
    private readonly TimeProvider _timeProvider = timeProvider ?? TimeProvider.System;

    /// <summary>
    /// Company list with the first qualifying address broken out into separate fields, plus
    /// relation counts. With no search, only the active flag filters; passing true for
    /// includeInactive keeps inactive companies as well.
    /// </summary>
    public async Task<List<CompanyListDto>> GetAllAsync(
        bool includeInactive = false,
        string? search = null,
        CancellationToken cancellationToken = default)
    {
        // A lone asterisk means "no search", so it is cleared before trimming and then matches
        // every company.
        if (search == "*") search = "";
        search = search?.Trim();
        // Wraps the term for a contains-style LIKE, for example " acme " trims to "acme" and
        // becomes "%acme%". An empty term leaves the pattern empty, and the IsNullOrEmpty check in
        // the filter then skips both LIKE tests.
        var searchPattern = string.IsNullOrEmpty(search) ? "" : $"%{search}%";
        // Includes the time of day, so an approval counts as valid only while its ValidToDate is
        // at or after the current moment.
        var now = _timeProvider.GetLocalNow().DateTime;
        // The four address subqueries use the same filter and order, so all four read the same
        // row: the address with the lowest type id among 1, 2 and 3 that has a country. For
        // example, a company with type 3 and type 2 addresses takes type 2, and its label gets the
        // " (b)" suffix. With no such address, the defaults are "" and 0.
        return await _dbContext.Companies
            .AsNoTracking()
            .Where(c => (includeInactive || c.IsActive)
                     && (string.IsNullOrEmpty(search)
                      || (c.OrgNumber != null && EF.Functions.Like(c.OrgNumber, searchPattern))
                      || (c.Name != null && EF.Functions.Like(c.Name, searchPattern))))
            .OrderBy(c => c.Name)
            .Select(c => new CompanyListDto
            {
                Id = c.Id,
                Name = c.Name,
                OrgNumber = c.OrgNumber,
                Address = _dbContext.Addresses
                    .Where(a => a.CompanyId == c.Id)
                    .Where(a => a.Country != null && (a.AddressTypeId == 1 || a.AddressTypeId == 2 || a.AddressTypeId == 3))
                    .OrderBy(a => a.AddressTypeId)
                    .Select(a => a.Address1)
                    .FirstOrDefault() ?? "",
                CountryId = _dbContext.Addresses
                    .Where(a => a.CompanyId == c.Id)
                    .Where(a => a.Country != null && (a.AddressTypeId == 1 || a.AddressTypeId == 2 || a.AddressTypeId == 3))
                    .OrderBy(a => a.AddressTypeId)
                    .Select(a => a.CountryId)
                    .FirstOrDefault() ?? 0,
                CountryCode = _dbContext.Addresses
                    .Where(a => a.CompanyId == c.Id)
                    .Where(a => a.Country != null && (a.AddressTypeId == 1 || a.AddressTypeId == 2 || a.AddressTypeId == 3))
                    .OrderBy(a => a.AddressTypeId)
                    .Select(a => a.Country != null ? a.Country.Code : "")
                    .FirstOrDefault() ?? "",
                Country = _dbContext.Addresses
                    .Where(a => a.CompanyId == c.Id)
                    .Where(a => a.Country != null && (a.AddressTypeId == 1 || a.AddressTypeId == 2 || a.AddressTypeId == 3))
                    .OrderBy(a => a.AddressTypeId)
                    .Select(a => a.Country == null ? "" : a.AddressTypeId == 1 ? a.Country.Name : a.AddressTypeId == 2 ? a.Country.Name + " (b)" : a.Country.Name + " (f)")
                    .FirstOrDefault() ?? "",
                ApprovalCount = _dbContext.Approvals.Count(a => a.HolderId == c.Id),
                ValidApprovalCount = _dbContext.Approvals.Count(a => a.HolderId == c.Id && a.ValidToDate.HasValue && a.ValidToDate.Value >= now),
                ProductCount = _dbContext.ProductCompanies.Count(pc => pc.CompanyId == c.Id),
                ContactCount = _dbContext.CompanyPeople.Count(cp => cp.CompanyId == c.Id),
                IsActive = c.IsActive
            })
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Same search rules as GetAllAsync, but it returns the list-page DTO, with only the country
    /// label and no separate address fields.
    /// </summary>
    public async Task<List<CompanyListPageDto>> GetListAsync(
        bool includeInactive,
        string? search,
        CancellationToken cancellationToken)
    {
        if (search == "*")
        {
            search = "";
        }

        // Unlike GetAllAsync, a null search becomes "" here, so the pattern and filter below never
        // see null.
        search = search?.Trim() ?? "";
        var searchPattern = string.IsNullOrEmpty(search) ? "" : "%" + search + "%";
        var now = _timeProvider.GetLocalNow().DateTime;

        // Counts are correlated subqueries. ValidApprovalCount excludes approvals that have no
        // ValidToDate as well as those whose date is already past.
        return await _dbContext.Companies
            .AsNoTracking()
            .Where(c =>
                (includeInactive || c.IsActive) &&
                (
                    string.IsNullOrEmpty(search) ||
                    (c.OrgNumber != null && EF.Functions.Like(c.OrgNumber, searchPattern)) ||
                    (c.Name != null && EF.Functions.Like(c.Name, searchPattern))
                )
            )
            .OrderBy(c => c.Name)
            .Select(c => new CompanyListPageDto
            {
                Id = c.Id,
                Name = c.Name,
                OrgNumber = c.OrgNumber,
                Country = _dbContext.Addresses
                    .Where(a => a.CompanyId == c.Id && a.Country != null && (a.AddressTypeId == 1 || a.AddressTypeId == 2 || a.AddressTypeId == 3))
                    .OrderBy(a => a.AddressTypeId)
                    .Select(a => a.Country == null
                        ? ""
                        : a.AddressTypeId == 1
                            ? a.Country.Name
                            : a.AddressTypeId == 2 ? a.Country.Name + " (b)" : a.Country.Name + " (f)")
                    .FirstOrDefault() ?? "",
                ApprovalCount = _dbContext.Approvals
                    .Count(a => a.HolderId == c.Id),
                ValidApprovalCount = _dbContext.Approvals
                    .Count(a => a.HolderId == c.Id && a.ValidToDate.HasValue && a.ValidToDate.Value >= now),
                ProductCount = _dbContext.ProductCompanies
                    .Count(pc => pc.CompanyId == c.Id),
                ContactCount = _dbContext.CompanyPeople
                    .Count(cp => cp.CompanyId == c.Id),
                IsActive = c.IsActive
            })
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Unpaged list built through the paged query path, so it uses token search and the default
    /// status tab instead of the LIKE search above. Only the rows are returned; the total and
    /// summary are dropped.
    /// </summary>
    public async Task<List<CompanyListPageDto>> GetCompaniesForListPageAsync(
        string search = "",
        bool includeInactive = false,
        CancellationToken cancellationToken = default)
    {
        // int.MaxValue as the page size makes Take return every matching row.
        var result = await GetCompaniesListPageAsync(new CompanyListPageParams
        {
            Search = search,
            IncludeInactive = includeInactive,
            PageSize = int.MaxValue
        }, cancellationToken);

        return result.Rows.ToList();
    }

    /// <summary>
    /// Paged, filtered and sorted company list. It also returns a summary computed over all
    /// companies, no matter which tab, search or filters are in effect.
    /// </summary>
    public async Task<CompanyListPageResultDto> GetCompaniesListPageAsync(
        CompanyListPageParams parameters,
        CancellationToken cancellationToken = default)
    {
        var pageIndex = parameters.PageIndex;
        var pageSize = parameters.PageSize;
        // Search text and filter values are normalised by the shared list-page helpers before any
        // predicate is built from them.
        var search = ListPageQueryHelpers.NormalizeSearch(parameters.Search);
        var sortDescending = parameters.SortDirection == ListPageSortDirection.Desc;
        var filters = NormalizeCompanyListFilters(parameters.Filters);
        // Despite the name, this value carries the full local date and time; it is the cutoff for
        // ValidApprovalCount.
        var today = _timeProvider.GetLocalNow().DateTime;

        // Unfiltered projection of every company. Both the summary and the filtered page are built
        // from it, so their counts agree on how relations are counted.
        var baseQuery = BuildCompanyListPageQuery(today);

        // Three separate count queries run one after another against the database. A company
        // counts as "without relations" only when its contact, approval and product counts are all
        // zero.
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

        // When inactive companies are requested and the tab is Active, no status filter is
        // applied, so active and inactive rows both appear. Any other tab always applies its own
        // status rule.
        var query = parameters.IncludeInactive && parameters.StatusTab == CompanyListStatusTab.Active
            ? baseQuery
            : ApplyCompanyStatusTab(baseQuery, parameters.StatusTab);
        // Search runs first and column filters run second, each narrowing the query returned by
        // the previous step.
        query = ApplyCompanyQuickSearch(query, search);
        query = ApplyCompanyColumnFilters(query, filters);

        // The total is taken after filtering but before paging, so it counts every matching row
        // and not just those on the page.
        var totalCount = await query.CountAsync(cancellationToken);
        // Skip uses the zero-based page index, for example page 2 with size 25 skips 50 rows and
        // takes rows 51 to 75.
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

    /// <summary>
    /// CSV of every row that matches the caller's current tab, search, filters and sort, ignoring
    /// the paging the caller asked for.
    /// </summary>
    public async Task<byte[]> ExportCompaniesCsvAsync(
        CompanyListPageParams parameters,
        CancellationToken cancellationToken = default)
    {
        // Works on a copy so that resetting the page index and size does not change the caller's
        // parameters object.
        var exportParameters = CloneParameters(parameters);
        // Page 0 with size int.MaxValue keeps the offset at zero and takes all rows.
        exportParameters.PageIndex = 0;
        exportParameters.PageSize = int.MaxValue;

        var rows = await GetCompaniesListPageAsync(exportParameters, cancellationToken);
        // Columns come from CsvColumns, in the order they are declared.
        return ListPageCsvExporter.BuildCsv(rows.Rows, CsvColumns);
    }

    /// <summary>
    /// Minimal list for pickers, with the same asterisk and LIKE search rules as GetAllAsync but no
    /// counts or address data.
    /// </summary>
    public async Task<List<CompanyListSimpleDto>> GetCompaniesSimpleAsync(
        string search = "",
        bool includeInactive = false,
        CancellationToken cancellationToken = default)
    {
        if (search == "*")
            search = "";
        // Trim is called directly on the parameter, so the search value has to be non-null by the
        // time it reaches this line.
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

    /// <summary>
    /// Every company, inactive ones included, as id and name pairs ordered by name. A null name
    /// becomes an empty string.
    /// </summary>
    public async Task<List<CompanySimpleDto>> GetCompanyAuditLookupAsync(CancellationToken cancellationToken = default)
    {
        return await _dbContext.Companies
            .AsNoTracking()
            .OrderBy(c => c.Name)
            .Select(c => new CompanySimpleDto { Id = c.Id, Name = c.Name ?? string.Empty })
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Full detail for one company, or null when no company has that id.
    /// </summary>
    public async Task<CompanyDto?> GetAsync(int id, CancellationToken cancellationToken)
    {
        // Split query makes EF Core load each of the four collections with its own SQL statement,
        // instead of joining them all into one wide result.
        var q = _dbContext.Companies
            .AsNoTracking()
            .AsSplitQuery()
            .Where(c => c.Id == id);

        // For contacts, the phone falls back to the person's mobile number when Phone is null, and
        // the email comes from the company-person link rather than from the person. A missing
        // address country maps to 0.
        return await q.Select(c => new CompanyDto
        {
            Id = c.Id,
            Name = c.Name,
            Email = c.Email,
            Phone = c.Phone,
            HomePage = c.HomePage,
            Enterprise = c.Enterprise,
            IsActive = c.IsActive,
            ParentId = c.ParentId,
            CustomerNumber = c.CustomerNumber,
            OrgNumber = c.OrgNumber,
            Comment = c.Comment,
            Contacts = _dbContext
                            .CompanyPeople
                            .Where(cp => cp.CompanyId == c.Id)
                            .Select(cp => new Application.Features.Persons.PersonDto
                            {
                                Id = cp.Person.Id,
                                FirstName = cp.Person.FirstName,
                                LastName = cp.Person.LastName,
                                Phone = cp.Person.Phone ?? cp.Person.Mobile,
                                Email = cp.Email,
                                LogonAccess = cp.Person.LogonAccess,
                                Comment = cp.Person.Comment,
                            }).ToList(),
            Addresses = _dbContext
                          .Addresses
                          .Where(a => a.CompanyId == c.Id)
                          .Select(a => new Application.Features.Addresses.AddressDto
                          {
                              Id = a.Id,
                              CompanyId = a.CompanyId,
                              AddressTypeId = a.AddressTypeId,
                              Address1 = a.Address1,
                              Address2 = a.Address2,
                              ZipCode = a.ZipCode,
                              City = a.City,
                              CountryId = a.CountryId ?? 0,
                          })
                          .ToList(),

            Products = _dbContext
                          .ProductCompanies
                          .Where(p => p.CompanyId == c.Id)
                          .Select(p => new SimpleProductDto
                          {
                              Id = p.Product.Id,
                              Name = p.Product.Name,
                              ProductNumber = p.Product.ProductApproval.Number,
                              ApprovalTypeId = p.Product.ProductApproval.ApprovalTypeId.ToString(),
                              ApprovalId = p.Product.ProductApprovalId,
                          })
                          .ToList(),

            Approvals = _dbContext
                          .Approvals
                          .Where(a => a.HolderId == c.Id)
                          .Select(a => new SimpleApprovalDto
                          {
                              Id = a.Id,
                              Number = a.Number,
                              Name = a.Name,
                              ApprovalTypeId = a.ApprovalTypeId.ToString(),
                              ApprovalStatusId = a.ApprovalStatusId,
                              ApprovalStatus = new Application.Features.Lookup.ApprovalStatusDto
                              {
                                  Id = a.ApprovalStatus.Id,
                                  Name = a.ApprovalStatus.Name
                              }
                          })
                          .ToList(),

        }).FirstOrDefaultAsync(cancellationToken);
    }

    /// <summary>
    /// Unfiltered projection that every paged-list filter, sort and count is built on. The country
    /// label and counts follow the same rules as GetListAsync, with "now" passed in so that a
    /// single cutoff applies to the whole request.
    /// </summary>
    private IQueryable<CompanyListPageDto> BuildCompanyListPageQuery(DateTime now) =>
        _dbContext.Companies.AsNoTracking().Select(c => new CompanyListPageDto
        {
            Id = c.Id,
            Name = c.Name,
            OrgNumber = c.OrgNumber,
            Country = _dbContext.Addresses
                .Where(a => a.CompanyId == c.Id && a.Country != null && (a.AddressTypeId == 1 || a.AddressTypeId == 2 || a.AddressTypeId == 3))
                .OrderBy(a => a.AddressTypeId)
                .Select(a => a.Country == null ? "" : a.AddressTypeId == 1 ? a.Country.Name : a.AddressTypeId == 2 ? a.Country.Name + " (b)" : a.Country.Name + " (f)")
                .FirstOrDefault() ?? "",
            ApprovalCount = _dbContext.Approvals
                .Where(a => a.HolderId == c.Id)
                .Count(),
            ValidApprovalCount = _dbContext.Approvals
                .Where(a => a.HolderId == c.Id && a.ValidToDate.HasValue && a.ValidToDate.Value >= now)
                .Count(),
            ProductCount = _dbContext.ProductCompanies
                .Where(pc => pc.CompanyId == c.Id)
                .Count(),
            ContactCount = _dbContext.CompanyPeople
                .Where(cp => cp.CompanyId == c.Id)
                .Count(),
            IsActive = c.IsActive
        });

    /// <summary>
    /// Copies the filter list into a new list, though the filter objects inside it are shared. The
    /// other fields are copied as values.
    /// </summary>
    private static CompanyListPageParams CloneParameters(CompanyListPageParams parameters) => new()
    {
        Search = parameters.Search,
        IncludeInactive = parameters.IncludeInactive,
        StatusTab = parameters.StatusTab,
        SortField = parameters.SortField,
        SortDirection = parameters.SortDirection,
        Filters = parameters.Filters.ToList(),
        PageIndex = parameters.PageIndex,
        PageSize = parameters.PageSize
    };

    /// <summary>
    /// Builds new filter objects rather than changing the ones passed in; only Value is normalised,
    /// while Field and Operator are kept as they are.
    /// </summary>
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

    /// <summary>
    /// Deleted shows inactive companies, and Unused shows active companies whose contact, approval
    /// and product counts are all zero. Any other tab, Active included, falls through to active
    /// companies only.
    /// </summary>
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
        // Each token adds its own Where clause, so a row has to match every token, though any one
        // field may satisfy a given token.
        var tokens = ListPageQueryHelpers.SplitSearchTokens(search);
        foreach (var token in tokens)
        {
            // Matches against the projected country label, suffix included, so searching for a
            // country name finds companies through their chosen address.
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
        // Filters run in list order, each one applied to the query produced by the filter before
        // it. A field that is not listed in the switch leaves the query unchanged.
        foreach (var filter in filters)
        {
            // Text fields go to the text filter helper and the count fields go to the number
            // filter helper, with the operator and the normalised value passed through unchanged.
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

    /// <summary>
    /// Name is the default sort key. Null strings sort as empty and null counts sort as zero, and
    /// Id is passed as an extra key for rows that tie.
    /// </summary>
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

    /// <summary>
    /// Each column pairs a key, a header label and a value selector. Counts are formatted with the
    /// invariant culture so the digits do not depend on the server's locale, and a null count
    /// yields a null cell.
    /// </summary>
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
