using System;
using BririNia.Application.Common.Interfaces.Persistence;
using BririNia.Application.Features.Companies;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.Companies;

public sealed partial class CompanyQuery : ICompanyReadModel
{
    public async Task<CompanyDto?> GetAsync(int id, CancellationToken cancellationToken)
    {
        var q = _dbContext.Companies
            .AsNoTracking()
            .AsSplitQuery()
            .Where(c => c.Id == id);

        var dto = await q.Select(c => new CompanyDto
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


        return dto;
    }
}
