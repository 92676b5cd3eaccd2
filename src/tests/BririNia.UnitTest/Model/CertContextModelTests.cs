/*
 * Round-trips one approval, checklist, application, company and person on SQLite with
 * EnsureCreated. The graph is saved in one call and the tracker is cleared. Reads from the
 * database then check the relationships, the discriminator values and the dates.
 */
using BririNia.Domain.Model;
using BririNia.Domain.Utility;
using BririNia.UnitTest.TestSupport;
using Microsoft.EntityFrameworkCore;
using Shouldly;

namespace BririNia.UnitTest.Model;

public class CertContextModelTests
{
    [Fact]
    public async Task EnsureCreated_OnSqlite_RoundTripsOneOfEachMainAggregate()
    {
        var cancellationToken = TestContext.Current.CancellationToken;
        await using var dbContext = TestCertContextFactory.CreateSqlite();

        var company = new Company { Name = "Fjordbygg AS", OrgNumber = "987654321", IsActive = true };
        var person = new Person { FirstName = "Kari", LastName = "Nordmann", Email = "kari@fjordbygg.example" };
        var approval = new ProductApproval
        {
            Number = "20001",
            Name = "Takelement",
            ApprovalType = new ApprovalType { Id = ApprovalTypeId.TechnicalApproval, Code = "TG" },
            ApprovalStatus = new ApprovalStatus { Name = "Gyldig" },
            InspectionFrequency = new FollowUpFrequency { Name = "Årlig", Frequency = 1, Interval = 12 },
            ControlFrequency = new FollowUpFrequency { Name = "Hvert annet år", Frequency = 1, Interval = 24 },
            Holder = company,
            HolderContact = person,
            ValidToDate = new DateTime(2030, 1, 31)
        };
        // The checklist refers to the approval only through its navigation; its ApprovalId is
        // checked after saving.
        var checklist = new RevisionChecklist { Approval = approval, Title = "5-års revisjon", IsActive = true, CreatedDate = new DateTime(2026, 1, 2) };
        var application = new ApplicationSubmission
        {
            Id = Guid.NewGuid(),
            SubmissionNumber = "S-2026-0001",
            ApprovalTypeId = ApprovalTypeId.TechnicalApproval,
            Status = ApplicationStatus.Pending,
            SubmittedAt = new DateTime(2026, 3, 4),
            PayloadJson = "{}",
            Company = company
        };
        // The company is shared by the approval and the application, so both must end up on the
        // same row.
        dbContext.AddRange(company, person, approval, checklist, application);
        await dbContext.SaveChangesAsync(cancellationToken);
        // Clearing the tracker forces the assertions below to read the stored rows.
        dbContext.ChangeTracker.Clear();

        var savedApproval = await dbContext.ProductApprovals.Include(a => a.Holder).Include(a => a.HolderContact).SingleAsync(cancellationToken);
        // The discriminator column is filled with "ProductApproval" for this type.
        savedApproval.Discriminator.ShouldBe("ProductApproval");
        savedApproval.Holder!.Name.ShouldBe("Fjordbygg AS");
        // The person was given only first and last names; Name reads back as "Kari Nordmann".
        savedApproval.HolderContact!.Name.ShouldBe("Kari Nordmann");
        savedApproval.ValidToDate.ShouldBe(new DateTime(2030, 1, 31));
        (await dbContext.RevisionChecklists.SingleAsync(cancellationToken)).ApprovalId.ShouldBe(savedApproval.Id);
        var savedApplication = await dbContext.ApplicationSubmissions.SingleAsync(cancellationToken);
        savedApplication.SubmissionNumber.ShouldBe("S-2026-0001");
        // Equal ids show that the shared company was stored once.
        savedApplication.CompanyId.ShouldBe(savedApproval.HolderId);
        (await dbContext.People.SingleAsync(p => p.Email == "kari@fjordbygg.example", cancellationToken)).Discriminator.ShouldBe("Person");
    }
}
