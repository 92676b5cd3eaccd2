/*
 * Builds one seeded CertContext for the project tests. It adds employees, projects, a past control
 * fee, lookup rows and four technical approvals, saves them, then detaches everything so each test
 * reads the data back through the services it tests. The caller owns the returned context and
 * disposes of it.
 */
using BririNia.Domain.Model;
using BririNia.Domain.Utility;
using BririNia.Persistence.Model;
using BririNia.UnitTest.TestSupport;

namespace BririNia.UnitTest.Features.Projects;

internal static class ProjectTestData
{
    // Employees 30 Kari Nord and 31 Per Sør (former employee). Projects: 40 P-40 Vinduer (Kari, fee 1000,
    // an earlier fee of 800), 41 P-41 Dører (Per), 42 P-42 without manager. TG approvals: 10 Alfa (initial and control
    // project 40), 11 Beta (control 40, withdrawn), 12 Gamma (initial 40), 13 Delta (control 41).
    public static async Task<CertContext> SeedAsync(bool sqlite = false)
    {
        // The sqlite flag picks a SQLite-backed context. Tests pass it where the database itself
        // must act, such as rejecting a duplicate project number.
        var dbContext = sqlite ? TestCertContextFactory.CreateSqlite() : TestCertContextFactory.Create();
        dbContext.Employees.AddRange(
            new Employee { Id = 30, FirstName = "Kari", LastName = "Nord", UserName = "kari", Email = "kari@example.org", FormerEmployee = false },
            new Employee { Id = 31, FirstName = "Per", LastName = "Sør", UserName = "per", FormerEmployee = true });
        dbContext.Projects.AddRange(
            new Project { Id = 40, Number = "P-40", Name = "Vinduer", Comment = "Nordvegg", ProjectManagerId = 30, ControlFee = 1000 },
            new Project { Id = 41, Number = "P-41", Name = "Dører", ProjectManagerId = 31, ControlFee = 300 },
            new Project { Id = 42, Number = "P-42" });
        dbContext.Add(new HistoricalControlFee { ProjectId = 40, ControlFee = 800, ValidToDate = new DateTime(2024, 1, 1) });
        // One type row, two statuses and one frequency give each approval below a row for every
        // lookup id it carries.
        dbContext.ApprovalTypes.Add(new ApprovalType { Id = ApprovalTypeId.TechnicalApproval, Code = "TG" });
        dbContext.ApprovalStatus.AddRange(new ApprovalStatus { Id = 1, Name = "Gyldig" }, new ApprovalStatus { Id = 2, Name = "Trukket" });
        dbContext.FollowUpFrequencies.Add(new FollowUpFrequency { Id = 1, Name = "Årlig", Frequency = 1, Interval = 12 });
        (int Id, string Name, int? Initial, int? Control, int Status)[] approvals =
            [(10, "Alfa", 40, 40, 1), (11, "Beta", null, 40, 2), (12, "Gamma", 40, null, 1), (13, "Delta", null, 41, 1)];
        foreach (var (id, name, initial, control, status) in approvals)
        {
            // Number is the id as text, so the relationship queries list these as "TG 10 Alfa" and
            // so on. Issued and valid-to days are id - 9, so ids 10 to 13 fall on 1 to 4 February;
            // Beta (11) gets 2 Feb 2024 and 2 Feb 2029.
            dbContext.ProductApprovals.Add(new ProductApproval
            {
                Id = id, Number = $"{id}", Name = name, ApprovalTypeId = ApprovalTypeId.TechnicalApproval, ApprovalStatusId = status,
                InitialProjectId = initial, ControlProjectId = control, InspectionFrequencyId = 1, ControlFrequencyId = 1,
                IssuedDate = new DateTime(2024, 2, id - 9), ValidToDate = new DateTime(2029, 2, id - 9),
            });
        }

        await dbContext.SaveChangesAsync(TestContext.Current.CancellationToken);
        // Clearing the tracker makes later queries load rows from the store rather than reuse the
        // instances added here.
        dbContext.ChangeTracker.Clear();
        return dbContext;
    }
}
