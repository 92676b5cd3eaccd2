/*
 * Builds read-only person lists from the database context through three paths: two methods that
 * filter with a LIKE pattern and can drop Employee rows, and a paged list-page path. The paged
 * path projects people into a PersonListPageDto query, narrows it by quick-search tokens and
 * column filters, counts the matches, then sorts and pages them, so EF Core turns the whole chain
 * into queries. CSV export reuses the paged path with a single page holding every match and passes
 * the rows to a shared exporter with a fixed column set. Each method starts a fresh query from the
 * injected context, and the class keeps nothing between calls.
 */
using BririNia.Application.Common.ListPages;
using BririNia.Application.Features.Persons;
using BririNia.Persistence.DataAccess.Common.ListPages;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;
using System.Globalization;

namespace BririNia.Persistence.Features.Persons
{
    public class PersonListQuery : IPersonListQuery
    {
        /// <summary>
        /// Each entry pairs a column key, a header text and a value selector for the CSV export.
        /// ContactCount is formatted with the invariant culture, so the digits do not depend on the
        /// server's culture.
        /// </summary>
        private static readonly IReadOnlyCollection<ListPageCsvExportColumn<PersonListPageDto>> CsvColumns = new[]
        {
            new ListPageCsvExportColumn<PersonListPageDto>("firstName", "Fornavn", person => person.FirstName),
            new ListPageCsvExportColumn<PersonListPageDto>("lastName", "Etternavn", person => person.LastName),
            new ListPageCsvExportColumn<PersonListPageDto>("email", "E-post arbeid", person => person.Email),
            new ListPageCsvExportColumn<PersonListPageDto>("privateEmail", "E-post privat", person => person.PrivateEmail),
            new ListPageCsvExportColumn<PersonListPageDto>("companyName", "Firma", person => person.CompanyName),
            new ListPageCsvExportColumn<PersonListPageDto>("contactCount", "Sertifikater", person => person.ContactCount.ToString(CultureInfo.InvariantCulture))
        };

        /// <summary>
        /// The context is supplied from outside, and this class never disposes it.
        /// </summary>
        private readonly CertContext _dbContext;
        public PersonListQuery(CertContext dbContext)
        {
            _dbContext = dbContext;
        }

        /// <summary>
        /// Returns the full matching list with per-person counts and no paging. A null search or
        /// "*" means no name filter.
        /// </summary>
        public async Task<List<PersonListDto>> GetPersons(string? search, bool includeEmployees = false, CancellationToken cancellationToken = default)
        {
            IQueryable<Domain.Model.Person> persons = _dbContext.People.AsNoTracking();

            if (search != null && search != "*")
            {
                // The pattern is wrapped in % so the text can match anywhere in a value. Any % or
                // _ inside the search text keeps its LIKE wildcard meaning.
                string searchPattern = $"%{search}%";
                // A person matches on first name, on last name, or on the name of any company
                // linked through CompanyPeople.
                persons = persons.Where(
                    x => EF.Functions.Like(x.FirstName, searchPattern) ||
                         EF.Functions.Like(x.LastName, searchPattern) ||
                         _dbContext.CompanyPeople.Any(cfc => cfc.PersonId == x.Id && EF.Functions.Like(cfc.Company.Name, searchPattern)));
            }
            if (!includeEmployees)
            {
                // Employees are recognised only by the Discriminator string, so every check here
                // must use the exact value "Employee".
                persons = persons.Where(i => i.Discriminator != "Employee");
            }

            // CompanyName takes the company link with the lowest Id and falls back to "" when
            // there is none. The four project-related counts are computed only for employees, and
            // other people get 0. For example, an employee managing 3 projects, 2 of which are
            // referenced by some approval as ControlProjectId, gets ProjectCount 3 and
            // ControlProjectCount 2.
            return await persons.OrderBy(x => x.LastName).ThenBy(x => x.FirstName).Select(x => new PersonListDto
            {
                Id = x.Id,
                FirstName = x.FirstName,
                LastName = x.LastName,
                Email = x.Email ?? "",
                PrivateEmail = x.PrivateEmail,
                CompanyName = _dbContext.CompanyPeople
                    .Where(cfc => cfc.PersonId == x.Id)
                    .OrderBy(cfc => cfc.Id)
                    .Select(cfc => cfc.Company.Name ?? "")
                    .FirstOrDefault() ?? "",
                ProjectCount = x.Discriminator == "Employee" ? _dbContext.Projects.Count(project => project.ProjectManagerId == x.Id) : 0,
                ControlProjectCount = x.Discriminator == "Employee" ? _dbContext.Projects.Count(project => project.ProjectManagerId == x.Id && _dbContext.ProductApprovals.Any(approval => approval.ControlProjectId == project.Id)) : 0,
                ProductApprovalCount = x.Discriminator == "Employee" ? _dbContext.ProductApprovals.Count(approval => approval.ControlProject != null && approval.ControlProject.ProjectManagerId == x.Id) : 0,
                ProductCount = x.Discriminator == "Employee" ? _dbContext.Products.Count(product => product.ProductApproval.ControlProject != null && product.ProductApproval.ControlProject.ProjectManagerId == x.Id) : 0,
                ContactCount = _dbContext.ProductApprovals.Count(approval => approval.HolderContactId == x.Id),
                Employee = x.Discriminator == "Employee"
            }).ToListAsync(cancellationToken);
        }

        /// <summary>
        /// Uses the same search and employee filtering as GetPersons but projects only the fields
        /// the list page needs, with ContactCount as the number of approvals naming the person as
        /// holder contact.
        /// </summary>
        public async Task<List<PersonListPageDto>> GetPersonsForListPage(string? search, bool includeEmployees = false, CancellationToken cancellationToken = default)
        {
            IQueryable<Domain.Model.Person> persons = _dbContext.People.AsNoTracking();

            if (search != null && search != "*")
            {
                string searchPattern = $"%{search}%";
                persons = persons.Where(
                    x => EF.Functions.Like(x.FirstName, searchPattern) ||
                         EF.Functions.Like(x.LastName, searchPattern) ||
                         _dbContext.CompanyPeople.Any(cfc => cfc.PersonId == x.Id && EF.Functions.Like(cfc.Company.Name, searchPattern)));
            }

            if (!includeEmployees)
            {
                persons = persons.Where(i => i.Discriminator != "Employee");
            }

            return await persons.OrderBy(x => x.LastName).ThenBy(x => x.FirstName).Select(x => new PersonListPageDto
            {
                Id = x.Id,
                FirstName = x.FirstName,
                LastName = x.LastName,
                Email = x.Email ?? "",
                PrivateEmail = x.PrivateEmail,
                CompanyName = _dbContext.CompanyPeople
                    .Where(cfc => cfc.PersonId == x.Id)
                    .OrderBy(cfc => cfc.Id)
                    .Select(cfc => cfc.Company.Name ?? "")
                    .FirstOrDefault() ?? "",
                ContactCount = _dbContext.ProductApprovals.Count(approval => approval.HolderContactId == x.Id)
            }).ToListAsync(cancellationToken);
        }

        /// <summary>
        /// Filtering order matters here. Search tokens and column filters are applied before
        /// counting, so TotalCount covers every match and not just one page. This path applies no
        /// Employee exclusion.
        /// </summary>
        public async Task<PersonListPageResultDto> GetPersonsListPageAsync(PersonListPageParams parameters, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(parameters);

            int pageIndex = parameters.PageIndex;
            int pageSize = parameters.PageSize;
            string? normalizedSearch = ListPageQueryHelpers.NormalizeSearch(parameters.Search);
            bool sortDescending = parameters.SortDirection == ListPageSortDirection.Desc;
            // Filter values are normalized once up front, so every filter helper receives cleaned
            // values.
            List<PersonListFilter> normalizedFilters = NormalizePersonListFilters(parameters.Filters);

            IQueryable<PersonListPageDto> query = BuildPersonListPageQuery();
            query = ApplyPersonQuickSearch(query, normalizedSearch);
            query = ApplyPersonColumnFilters(query, normalizedFilters);

            // The count runs before sorting and paging because neither step changes how many rows
            // match.
            int totalCount = await query.CountAsync(cancellationToken);

            // Skip uses pageIndex * pageSize. For example, page 2 with size 25 skips 50 rows and
            // returns rows 51 to 75.
            List<PersonListPageDto> rows = await ApplyPersonSort(query, parameters.SortField, sortDescending)
                .Skip(pageIndex * pageSize)
                .Take(pageSize)
                .ToListAsync(cancellationToken);

            return new PersonListPageResultDto
            {
                Rows = rows,
                TotalCount = totalCount,
                PageIndex = pageIndex,
                PageSize = pageSize
            };
        }

        /// <summary>
        /// Copies search, sort and filters from the caller but ignores its paging. PageIndex 0
        /// makes the skip 0 * int.MaxValue = 0, and Take(int.MaxValue) returns every match in the
        /// chosen sort order.
        /// </summary>
        public async Task<byte[]> ExportPersonsCsvAsync(PersonListPageParams parameters, CancellationToken cancellationToken = default)
        {
            PersonListPageResultDto result = await GetPersonsListPageAsync(new PersonListPageParams
            {
                Search = parameters.Search,
                SortField = parameters.SortField,
                SortDirection = parameters.SortDirection,
                Filters = parameters.Filters,
                PageIndex = 0,
                PageSize = int.MaxValue
            }, cancellationToken);
            return ListPageCsvExporter.BuildCsv(result.Rows, CsvColumns);
        }

        /// <summary>
        /// Base projection for the paged path, with the same CompanyName and ContactCount rules as
        /// the older methods. Later Where and OrderBy calls use DTO members, which EF Core maps
        /// back to these projected expressions.
        /// </summary>
        private IQueryable<PersonListPageDto> BuildPersonListPageQuery()
        {
            return _dbContext.People.AsNoTracking().Select(x => new PersonListPageDto
            {
                Id = x.Id,
                FirstName = x.FirstName,
                LastName = x.LastName,
                Email = x.Email ?? "",
                PrivateEmail = x.PrivateEmail,
                CompanyName = _dbContext.CompanyPeople
                    .Where(cfc => cfc.PersonId == x.Id)
                    .OrderBy(cfc => cfc.Id)
                    .Select(cfc => cfc.Company.Name ?? "")
                    .FirstOrDefault() ?? "",
                ContactCount = _dbContext.ProductApprovals.Count(approval => approval.HolderContactId == x.Id)
            });
        }

        /// <summary>
        /// Returns new filter objects with Field and Operator copied and only Value normalized, so
        /// the caller's list is left unchanged.
        /// </summary>
        private static List<PersonListFilter> NormalizePersonListFilters(List<PersonListFilter> filters) {
            return filters.Select(filter => new PersonListFilter
            {
                Field = filter.Field,
                Operator = filter.Operator,
                Value = ListPageQueryHelpers.NormalizeFilterValue(filter.Value)
            }).ToList();
        }

        private static IQueryable<PersonListPageDto> ApplyPersonQuickSearch(IQueryable<PersonListPageDto> query, string? search) {
            // Each token adds its own Where, so every token must match, but each token may match
            // any one of the five fields. For example, "anna oslo" keeps a person only if some
            // field contains "anna" and some field contains "oslo".
            foreach (string token in ListPageQueryHelpers.SplitSearchTokens(search)) {
                query = query.Where(person => person.FirstName.Contains(token) ||
                                              person.LastName.Contains(token) ||
                                              (person.Email != null && person.Email.Contains(token)) ||
                                              (person.PrivateEmail != null && person.PrivateEmail.Contains(token)) ||
                                              (person.CompanyName != null && person.CompanyName.Contains(token)));
            }

            return query;
        }

        private static IQueryable<PersonListPageDto> ApplyPersonColumnFilters(IQueryable<PersonListPageDto> query, IReadOnlyCollection<PersonListFilter> filters) {
            // Filters are chained, so all of them must hold. A field value not listed leaves the
            // query unchanged.
            foreach (PersonListFilter filter in filters) {
                query = filter.Field switch
                {
                    PersonListFilterField.FirstName => ListPageQueryHelpers.ApplyTextFilter(query, filter.Operator, filter.Value, person => person.FirstName),
                    PersonListFilterField.LastName => ListPageQueryHelpers.ApplyTextFilter(query, filter.Operator, filter.Value, person => person.LastName),
                    PersonListFilterField.Email => ApplyPersonEmailFilter(query, filter),
                    PersonListFilterField.PrivateEmail => ListPageQueryHelpers.ApplyTextFilter(query, filter.Operator, filter.Value, person => person.PrivateEmail),
                    PersonListFilterField.CompanyName => ListPageQueryHelpers.ApplyTextFilter(query, filter.Operator, filter.Value, person => person.CompanyName),
                    PersonListFilterField.ContactCount => ListPageQueryHelpers.ApplyNumberFilter(query, filter.Operator, filter.Value, person => person.ContactCount),
                    _ => query
                };
            }

            return query;
        }

        private static IQueryable<PersonListPageDto> ApplyPersonEmailFilter(IQueryable<PersonListPageDto> query, PersonListFilter filter) {
            // HasMultipleValues treats a work email containing ";" as holding several addresses.
            // Every other operator goes to the shared text filter.
            if (filter.Operator == ListPageFilterOperator.HasMultipleValues) {
                return query.Where(person => person.Email != null && person.Email.Contains(";"));
            }

            return ListPageQueryHelpers.ApplyTextFilter(query, filter.Operator, filter.Value, person => person.Email);
        }

        private static IOrderedQueryable<PersonListPageDto> ApplyPersonSort(IQueryable<PersonListPageDto> query, PersonListSortField sortField, bool sortDescending) {
            // Every sort passes Id (null as 0) as a final key, and null text sorts as an empty
            // string. Any other field, LastName included, sorts by last name and then first name
            // in the requested direction, with Id always ascending, so rows with equal names keep
            // a fixed order between pages.
            return sortField switch
            {
                PersonListSortField.FirstName => ListPageQueryHelpers.ApplySort(query, person => person.FirstName, sortDescending, person => person.Id ?? 0),
                PersonListSortField.Email => ListPageQueryHelpers.ApplySort(query, person => person.Email ?? string.Empty, sortDescending, person => person.Id ?? 0),
                PersonListSortField.PrivateEmail => ListPageQueryHelpers.ApplySort(query, person => person.PrivateEmail ?? string.Empty, sortDescending, person => person.Id ?? 0),
                PersonListSortField.CompanyName => ListPageQueryHelpers.ApplySort(query, person => person.CompanyName ?? string.Empty, sortDescending, person => person.Id ?? 0),
                PersonListSortField.ContactCount => ListPageQueryHelpers.ApplySort(query, person => person.ContactCount, sortDescending, person => person.Id ?? 0),
                _ => sortDescending ? query.OrderByDescending(person => person.LastName).ThenByDescending(person => person.FirstName).ThenBy(person => person.Id ?? 0) : query.OrderBy(person => person.LastName).ThenBy(person => person.FirstName).ThenBy(person => person.Id ?? 0)
            };
        }
    }
}
