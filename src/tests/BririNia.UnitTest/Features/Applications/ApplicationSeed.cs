/*
 * Builds and stores the data the application tests share. Submission and Employee create entities
 * with fixed defaults, SeedEmployeesAsync stores five employees with their roles, and
 * SeedScopedSubmissionsAsync stores the scoped submissions and returns them keyed by submission
 * number. Both seeders save with the running test's cancellation token.
 */
using BririNia.Domain.Model;
using BririNia.Domain.Utility;
using BririNia.Persistence.Model;

namespace BririNia.UnitTest.Features.Applications;

// Submissions of every kind the read access scope tells apart, with the people, companies and approvals they name.
internal static class ApplicationSeed
{
    /// <summary>
    /// Submission assigns this leader by default, and the scope tests read as this employee; the
    /// other leader is assigned only to the "other" submission.
    /// </summary>
    public const int HeadOfResearchId = 20;
    public const int OtherHeadOfResearchId = 21;

    /// <summary>
    /// Each call takes a new Guid, and the payload and contract path come from the number, so "S-1"
    /// gives contracts/S-1.pdf, the path the contract test rebuilds. Passing headOfResearchId: null
    /// leaves the submission unassigned.
    /// </summary>
    public static ApplicationSubmission Submission(string number, ApprovalTypeId type = ApprovalTypeId.TechnicalApproval, int? headOfResearchId = HeadOfResearchId) => new()
    {
        Id = Guid.NewGuid(),
        SubmissionNumber = number,
        ApprovalTypeId = type,
        Status = ApplicationStatus.Pending,
        SubmittedAt = new DateTime(2026, 6, 1),
        PayloadJson = "{\"number\":\"" + number + "\"}",
        ContractPdfPath = "contracts/" + number + ".pdf",
        AssignedHeadOfResearchId = headOfResearchId
    };

    /// <summary>
    /// UserName is the first name in lower case.
    /// </summary>
    public static Employee Employee(int id, string firstName, string lastName, string? email = null, bool former = false) => new()
    {
        Id = id,
        FirstName = firstName,
        LastName = lastName,
        Email = email,
        UserName = firstName.ToLowerInvariant(),
        FormerEmployee = former
    };

    // Employees 1 (SIC) and 2-5 (research leaders; 3 has left, 4 has no e-mail).
    public static async Task SeedEmployeesAsync(CertContext dbContext)
    {
        dbContext.Employees.AddRange(
            Employee(1, "Siri", "Sande", "siri@sic.example"),
            Employee(2, "Are", "Berg", "are@sic.example"),
            Employee(3, "Bodil", "Aas", "bodil@sic.example", former: true),
            Employee(4, "Carl", "Aas"),
            Employee(5, "Dag", "Aas", "dag@sic.example"));
        dbContext.AddRange(new Role { Id = 1, Name = "SIC-medarbeider" }, new Role { Id = 2, Name = "Forskningsleder" });
        // Employee 3 holds both roles, so the tests meet a former employee who is also in SIC.
        dbContext.EmployeeRoles.AddRange(
            new EmployeeRole { EmployeeId = 1, RoleId = 1 },
            new EmployeeRole { EmployeeId = 2, RoleId = 2 },
            new EmployeeRole { EmployeeId = 3, RoleId = 2 },
            new EmployeeRole { EmployeeId = 3, RoleId = 1 },
            new EmployeeRole { EmployeeId = 4, RoleId = 2 },
            new EmployeeRole { EmployeeId = 5, RoleId = 2 });
        await dbContext.SaveChangesAsync(TestContext.Current.CancellationToken);
    }

    public static async Task<Dictionary<string, ApplicationSubmission>> SeedScopedSubmissionsAsync(CertContext dbContext)
    {
        dbContext.Companies.Add(new Company { Id = 1, Name = "Takverk AS", OrgNumber = "987 654 321" });
        dbContext.Employees.AddRange(Employee(HeadOfResearchId, "Hege", "Dahl"), Employee(OtherHeadOfResearchId, "Per", "Lie"));
        // Each approval is processed by one approved submission below; the two differ in status
        // id, and the scope tests show approved-under-work and approved-valid being treated
        // differently.
        dbContext.ProductApprovals.AddRange(
            new ProductApproval { Id = 100, Number = "100", Name = "Gyldig", ApprovalStatusId = 1 },
            new ProductApproval { Id = 101, Number = "101", Name = "Under arbeid", ApprovalStatusId = 3 });
        // ToDictionary throws on a repeated key, so every submission number here must be unique.
        var submissions = new[]
        {
            Submission("assigned"),
            Submission("other", headOfResearchId: OtherHeadOfResearchId),
            Submission("person", ApprovalTypeId.GenericProductApproval, headOfResearchId: null),
            Submission("archived"),
            Submission("approved-valid"),
            Submission("approved-under-work")
        }.ToDictionary(submission => submission.SubmissionNumber);
        // The person submission also has the GenericProductApproval type and no leader; company 1
        // gives the prefill test a name and org number to read.
        submissions["person"].CompanyId = 1;
        submissions["archived"].ArchivedAt = new DateTime(2026, 7, 1);
        submissions["approved-valid"].Status = ApplicationStatus.Approved;
        submissions["approved-valid"].ProcessedApprovalId = 100;
        submissions["approved-under-work"].Status = ApplicationStatus.Approved;
        submissions["approved-under-work"].ProcessedApprovalId = 101;
        dbContext.ApplicationSubmissions.AddRange(submissions.Values);
        await dbContext.SaveChangesAsync(TestContext.Current.CancellationToken);
        // Clearing the tracker detaches the returned entities so later queries read stored rows;
        // the tests use the returned objects for their Id and SubmissionNumber.
        dbContext.ChangeTracker.Clear();
        return submissions;
    }
}
