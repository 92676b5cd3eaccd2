/*
 * Reads company summaries from the database without change tracking, filtered by active state and
 * an optional search, ordered by name. Each summary carries its representatives, approvals,
 * registered product details and a count of approved products.
 */
using BririNia.Application.Features.Companies;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.Companies;

public sealed partial class CompanyQuery : ICompanyReadModel
{
    public async Task<List<CompanyListDto>> GetCompaniesAsync(
        string search = "",
        bool includeInactive = false,
        CancellationToken cancellationToken = default)
    {
        // A lone "*" means no filter, so every company is returned rather than names containing an
        // asterisk.
        if (search == "*")
            search = "";
        // Split query loads the three included collections in separate SQL statements; inactive
        // companies drop out unless includeInactive is true.
        var companies = _dbContext.Companies
            .AsNoTracking()
            .AsSplitQuery()
            .Include(c => c.Representatives)
            .Include(c => c.Approvals)
            .Include(c => c.Registrations)
            .Where(c => includeInactive || c.IsActive);

        // Substring match on org number or name, so "12" matches "5512-3"; null columns never
        // match.
        if (!string.IsNullOrEmpty(search))
            companies = companies.Where(c =>
                (c.OrgNumber != null && EF.Functions.Like(c.OrgNumber, $"%{search}%")) ||
                (c.Name != null && EF.Functions.Like(c.Name, $"%{search}%")));

        // ApprovedProductCount counts any product whose current valid approval names this company,
        // registered or not, while ProductCount counts only this company's registrations.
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
}
