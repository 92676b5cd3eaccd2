using BririNia.Application.Features.Companies;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Hybrid;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using BririNia.Persistence.Model;
using BririNia.Domain.Model;
using System;

namespace BririNia.Persistence.Features.Companies;

public sealed partial class CompanyQuery(
    CertContext dbContext,
    TimeProvider timeProvider) : ICompanyReadModel
{
    private readonly CertContext _dbContext = dbContext;
    private readonly TimeProvider _timeProvider = timeProvider;

    public async Task<List<CompanyListPageDto>> GetListAsync(
        bool includeInactive,
        string? search,
        CancellationToken cancellationToken)
    {
        if (search == "*")
        {
            search = "";
        }

        search = search?.Trim() ?? "";
        var searchPattern = string.IsNullOrEmpty(search) ? "" : "%" + search + "%";
        var now = _timeProvider.GetLocalNow().DateTime;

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
}
