using BririNia.Application.Features.Companies;
using BririNia.Domain.Model;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.Companies;

public sealed partial class CompanyQuery : ICompanyReadModel
{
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
}
