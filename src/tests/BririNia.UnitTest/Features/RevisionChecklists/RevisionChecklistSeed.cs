/*
 * Builds shared test data for the revision checklist tests. ApprovalAsync saves one product
 * approval together with its four staff members and returns them as a SeededApproval. FromTemplate
 * and ToUpdate turn read DTOs back into the create and update DTOs that the checklist calls take.
 * Call ApprovalAsync first, because both DTO builders need the saved approval's Id. Now is one
 * fixed UTC instant, so tests can compare saved times exactly.
 */
using BririNia.Application.Features.RevisionChecklists;
using BririNia.Domain.Model;
using BririNia.Domain.Utility;
using BririNia.Persistence.Model;

namespace BririNia.UnitTest.Features.RevisionChecklists;

// A product approval with its head of research, revision officer, quality assurer and control project manager.
internal sealed record SeededApproval(ProductApproval Approval, Employee HeadOfResearch, Employee RevisionOfficer, Employee QualityAssurer, Employee ProjectManager);

/// <summary>
/// Static helpers only; every call builds new entities, so tests never share tracked instances.
/// </summary>
internal static class RevisionChecklistSeed
{
    /// <summary>
    /// Fixed rather than read from the clock, so a time written in a test can be checked for
    /// equality after it is saved and read back.
    /// </summary>
    public static readonly DateTime Now = new(2026, 5, 4, 10, 0, 0, DateTimeKind.Utc);

    public static Employee Employee(string firstName, string lastName, bool former = false) => new()
    {
        FirstName = firstName,
        LastName = lastName,
        UserName = firstName.ToLowerInvariant(),
        Email = $"{firstName.ToLowerInvariant()}@org.example",
        FormerEmployee = former
    };

    /// <summary>
    /// Builds the whole approval graph in memory and adds only the approval. EF Core's Add follows
    /// the navigations and inserts the type, status, frequencies, holder, project and employees
    /// along with it.
    /// </summary>
    public static async Task<SeededApproval> ApprovalAsync(CertContext dbContext)
    {
        // The record is built first, so the same Employee instances sit both in the record and on
        // the approval. Each employee then becomes a single row.
        var seeded = new SeededApproval(
            new ProductApproval
            {
                Number = "2301",
                Name = "Takelement",
                ApprovalType = new ApprovalType { Id = ApprovalTypeId.TechnicalApproval, Code = "TG" },
                ApprovalStatus = new ApprovalStatus { Name = "Gyldig" },
                InspectionFrequency = new FollowUpFrequency { Name = "Årlig", Frequency = 1, Interval = 12 },
                ControlFrequency = new FollowUpFrequency { Name = "Årlig", Frequency = 1, Interval = 12 },
                Holder = new Company { Name = "Fjordbygg AS", IsActive = true }
            },
            Employee("Hedda", "Forsk"),
            Employee("Rolf", "Revisor"),
            Employee("Kine", "Kvalitet"),
            Employee("Per", "Prosjekt"));
        // These navigations can only be set after construction, because they refer to the record's
        // own members.
        seeded.Approval.HeadOfResearch = seeded.HeadOfResearch;
        seeded.Approval.RevisionOfficer = seeded.RevisionOfficer;
        seeded.Approval.QualityAssurer = seeded.QualityAssurer;
        // The project manager is not set on the approval directly; it is reached through a new
        // control project.
        seeded.Approval.ControlProject = new Project { Number = "P-1", ProjectManager = seeded.ProjectManager };
        dbContext.ProductApprovals.Add(seeded.Approval);
        // Saving fills in the generated keys on the tracked entities, so callers can read
        // seeded.Approval.Id straight from the returned record.
        await dbContext.SaveChangesAsync(TestContext.Current.CancellationToken);
        return seeded;
    }

    // The create DTO that a checklist built from a template carries.
    public static RevisionChecklistCreateDto FromTemplate(RevisionChecklistTemplateDto template, int approvalId) => new()
    {
        ApprovalId = approvalId,
        Title = template.Name,
        CreatedBy = "rolf",
        Sections = template.Sections.Select(section => new RevisionChecklistSectionCreateDto
        {
            SectionNumber = section.SectionNumber,
            Title = section.Title ?? string.Empty,
            ExternalTitle = section.ExternalTitle,
            ExternalDescription = section.ExternalDescription,
            IsFromTemplate = true,
            IsLocked = section.IsLocked,
            Tasks = section.Tasks.Select(task => new RevisionChecklistTaskCreateDto
            {
                Description = task.Description,
                IsInternal = task.IsInternal,
                AssignedTo = task.AssignedTo,
                IsFromTemplate = true,
                IsLocked = task.IsLocked,
                Order = task.Order
            }).ToList()
        }).ToList()
    };

    // The update DTO that sends a checklist back as it was read.
    public static RevisionChecklistUpdateDto ToUpdate(RevisionChecklistDto checklist) => new()
    {
        ApprovalId = checklist.ApprovalId,
        Title = checklist.Title,
        InternalNote = checklist.InternalNote,
        Sections = checklist.Sections.Select(section => new RevisionChecklistSectionCreateDto
        {
            Id = section.Id,
            SectionNumber = section.SectionNumber,
            Title = section.Title,
            IsInternal = section.IsInternal,
            IsFromTemplate = section.IsFromTemplate,
            IsLocked = section.IsLocked,
            IsNotRelevant = section.IsNotRelevant,
            Tasks = section.Tasks.Select(task => new RevisionChecklistTaskCreateDto
            {
                Id = task.Id,
                Description = task.Description,
                IsInternal = task.IsInternal,
                AssignedTo = task.AssignedTo,
                CompletedAt = task.CompletedAt,
                ProjectLeaderApproved = task.ProjectLeaderApproved,
                QualityAssurerApproved = task.QualityAssurerApproved,
                IsNotRelevant = task.IsNotRelevant,
                Order = task.Order
            }).ToList()
        }).ToList()
    };
}
