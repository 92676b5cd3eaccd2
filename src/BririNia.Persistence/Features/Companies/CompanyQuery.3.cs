using BririNia.Application.Features.Companies;
using BririNia.Domain.Model;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.Companies;

public sealed class CompanyQuery(
    CertContext dbContext,
    ITimeProvider timeProvider) : ICompanyReadModel
{
    private readonly CertContext _dbContext = dbContext;
    private readonly ITimeProvider _timeProvider = timeProvider;

    public async Task<List<CompanyListDto>> GetAllAsync(
        bool includeInactive = false,
        string? search = null,
        CancellationToken cancellationToken = default)
    {
        if (search == "*") search = "";
        search = search?.Trim();
        var searchPattern = string.IsNullOrEmpty(search) ? "" : $"%{search}%";
        var now = _timeProvider.GetLocalNow().DateTime;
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
}
