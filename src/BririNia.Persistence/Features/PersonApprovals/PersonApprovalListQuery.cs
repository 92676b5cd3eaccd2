using BririNia.Application.Features.PersonApprovals;
using BririNia.Domain.Model;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.PersonApprovals;

public sealed partial class PersonApprovalListQuery : IPersonApprovalListQuery
{
    private readonly CertContext _dbContext;

    public PersonApprovalListQuery(CertContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<IEnumerable<PersonApprovalListDto>> GetPersonApprovalsAsync(string search, int status, int? disciplineId, CancellationToken cancellationToken)
    {
        IQueryable<PersonApproval> query = _dbContext.PersonApprovals.AsNoTracking().AsQueryable();

        query = ApplyStatusFilter(query, status);
        query = ApplySearchFilter(query, search);
        query = ApplyDisciplineFilter(query, disciplineId);

        return await GetPersonApprovalsProjectedQuery(query).ToListAsync(cancellationToken);
    }

    public async Task<PersonApprovalListPageDto> GetPersonApprovalsPageAsync(PersonApprovalListPageParams parameters, CancellationToken cancellationToken = default)
    {
        PersonApprovalListPageFilters filters = NormalizeListPageFilters(parameters);
        IQueryable<PersonApproval> query = _dbContext.PersonApprovals.AsNoTracking().AsQueryable();

        query = ApplyStatusFilter(query, filters.Status);
        query = ApplyDisciplineFilter(query, filters.DisciplineId);
        IQueryable<PersonApproval> baseQuery = query;
        query = await ApplyQuickSearchAsync(query, baseQuery, filters.Search, cancellationToken);
        query = ApplyColumnFilters(query, filters.ColumnFilters);

        int totalCount = await query.CountAsync(cancellationToken);
        if (totalCount == 0)
        {
            return new PersonApprovalListPageDto
            {
                Rows = new List<PersonApprovalListDto>(),
                TotalCount = totalCount,
                PageIndex = filters.PageIndex,
                PageSize = filters.PageSize
            };
        }

        IQueryable<PersonApproval> pagedQuery = ApplySort(query, filters.SortField, filters.SortDescending)
            .Skip(filters.PageIndex * filters.PageSize)
            .Take(filters.PageSize);

        List<PersonApprovalListRow> rows = await GetPersonApprovalPageRowsQuery(pagedQuery).ToListAsync(cancellationToken);
        List<PersonApprovalListDto> approvals = rows.Select(ToPersonApprovalListDto).ToList();

        if (approvals.Count > 0)
        {
            await AddScopeLabelsForIdsAsync(approvals, approvals.Select(approval => approval.Id).ToArray(), cancellationToken);
        }

        return new PersonApprovalListPageDto
        {
            Rows = approvals,
            TotalCount = totalCount,
            PageIndex = filters.PageIndex,
            PageSize = filters.PageSize
        };
    }
}
