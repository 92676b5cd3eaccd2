/*
 * Builds one approval with a full graph of related rows in a test context. It resolves
 * IProductApprovalDetailsQuery from the test service provider and checks the returned DTO field by
 * field, including flattened names, product company lists and the link collections. It also checks
 * that an unknown id gives null. A second approval is saved beside the first, so the query must
 * select by id.
 */
using BririNia.Application.Features.ProductApprovals;
using BririNia.Domain.Model;
using BririNia.Domain.Utility;
using BririNia.UnitTest.TestSupport;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;

namespace BririNia.UnitTest.Features.ProductApprovals;

public class ProductApprovalDetailsQueryTests
{
    [Fact]
    public async Task GetProductApproval_MapsTheApprovalWithItsProductsCompaniesGroupsStandardsAndCprGroups()
    {
        var token = TestContext.Current.CancellationToken;
        await using var dbContext = TestCertContextFactory.Create();
        // The manager serves as both revision officer and project manager. The expected group name
        // "Bygg" and manager name "Per Prosjekt" therefore come from this one employee.
        var manager = ProductApprovalSeed.Employee(dbContext, "Per", "Prosjekt", e => { e.Group = new Group { Name = "Bygg" }; e.Email = "per@example.no"; });
        var holder = new Company { Name = "Vindu AS", OrgNumber = "999888777", Email = "post@vindu.no" };
        var maker = new Company { Name = "Glass AB" };
        var contact = new Employee { FirstName = "Kari", LastName = "Kontakt", UserName = "kari" };
        // The holder company is also the issuer, so Issuer.Name equals the holder's name. The
        // expected status "Gyldig", type code "ENK" and frequency "Årlig" are not set in this
        // lambda, so they come from what ProductApprovalSeed.Approval supplies.
        var approval = ProductApprovalSeed.Approval(dbContext, ApprovalTypeId.Enk, "0042", a =>
        {
            a.Holder = holder;
            a.Issuer = holder;
            a.HolderContact = contact;
            a.RevisionOfficer = manager;
            a.ControlProject = new Project { Number = "P-7", Name = "Kontroll", ProjectManager = manager, ControlFee = 1200 };
            a.ApprovalFeeClass = new ApprovalFee { ApprovalTypeId = ApprovalTypeId.Enk, PriceCode = "A1", Fee = 2500m };
            a.ValidToDate = new DateTime(2030, 1, 1);
            // This revoked date is expected in both RevokedDate and RevocedDate on the DTO.
            a.RevocedDate = new DateTime(2029, 1, 1);
            a.ConfirmationSendtDate = new DateTime(2025, 5, 5);
            a.RenewalIntent = RenewalIntent.Renewal;
        });
        // The window gets two companies; the door gets no EnName and no companies. The expected
        // values for the door are empty strings, not nulls.
        var window = new Product { Name = "Vindu", EnName = "Window", ProductApproval = approval };
        var door = new Product { Name = "Dør", ProductApproval = approval };
        // The maker is added before the holder. The expected company names "Glass AB,Vindu AS" and
        // CompanyIds [maker, holder] follow that order.
        dbContext.ProductCompanies.AddRange(new ProductCompany { Product = window, Company = maker }, new ProductCompany { Product = window, Company = holder });
        dbContext.Products.Add(door);
        dbContext.ProductApprovalProductGroups.Add(new ProductApprovalProductGroup { ProductApproval = approval, ProductGroup = new ProductGroup { Name = "Vinduer" } });
        dbContext.ProductApprovalProductStandards.Add(new ProductApprovalProductStandard { ProductApproval = approval, ProductStandard = new ProductStandard { Name = "NS 3510" } });
        dbContext.ProductApprovalCprGroups.Add(new ProductApprovalCprGroup { ProductApproval = approval, CprGroup = new CprGroup { Name = "Glass" } });
        // This second approval of the same type makes sure the query filters by id and does not
        // just return the only row.
        ProductApprovalSeed.Approval(dbContext, ApprovalTypeId.Enk, "0043");
        await dbContext.SaveChangesAsync(token);
        var query = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IProductApprovalDetailsQuery>();

        var dto = await query.GetProductApprovalAsync(approval.Id, token);

        // HolderContact.Name is expected as first and last name joined, "Kari Kontakt".
        // ProductStandardComment is never set but is expected as "".
        dto.ShouldNotBeNull();
        (dto.Number, dto.ApprovalType!.Code, dto.ApprovalStatus!.Name, dto.Holder!.OrgNumber, dto.Issuer!.Name, dto.HolderContact!.Name)
            .ShouldBe(("0042", "ENK", "Gyldig", "999888777", "Vindu AS", "Kari Kontakt"));
        (dto.RevisionOfficer!.GroupName, dto.ControlProject!.Number, dto.ControlProject.ProjectManagerName, dto.ControlProject.ControlFee)
            .ShouldBe(("Bygg", "P-7", "Per Prosjekt", (int?)1200));
        (dto.ApprovalFeeClass!.PriceCode, dto.ApprovalFeeClass.ApprovalType!.Code, dto.ControlFrequency!.Name, dto.InspectionFrequencyId)
            .ShouldBe(("A1", "ENK", "Årlig", approval.InspectionFrequencyId));
        (dto.RevokedDate, dto.RevocedDate, dto.ConfirmationSentDate, dto.RenewalIntent, dto.ProductStandardComment)
            .ShouldBe((approval.RevocedDate, approval.RevocedDate, approval.ConfirmationSendtDate, RenewalIntent.Renewal, ""));
        // Products are compared as (Name, EnName, comma-joined company names) in insertion order.
        dto.Products.Select(p => (p.Name, p.EnName, string.Join(",", p.Companies.Select(c => c.Name)))).ShouldBe([("Vindu", "Window", "Glass AB,Vindu AS"), ("Dør", "", "")]);
        dto.Products[0].CompanyIds.ShouldBe([maker.Id, holder.Id]);
        (dto.ProductGroups.Single().Name, dto.ProductStandards.Single().Name, dto.CprGroups.Single().Name).ShouldBe(("Vinduer", "NS 3510", "Glass"));
        (await query.GetProductApprovalAsync(999, token)).ShouldBeNull();
    }
}
