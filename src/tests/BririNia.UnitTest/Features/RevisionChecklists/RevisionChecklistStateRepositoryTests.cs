/*
 * Checks the checklist state repository on SQLite. The test seeds a checklist made from the
 * five-year template, an older checklist on the same approval and an active one on another
 * approval, then clears the change tracker. It edits entities returned by the repository and calls
 * SaveChangesAsync once, so the edits persist only if those entities are tracked. It also requires
 * that the activation context holds only the approval's own checklists and that unknown ids give
 * null.
 */
using BririNia.Application.Features.RevisionChecklists;
using BririNia.Domain.Model;
using BririNia.UnitTest.TestSupport;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;
using static BririNia.UnitTest.Features.RevisionChecklists.RevisionChecklistSeed;

namespace BririNia.UnitTest.Features.RevisionChecklists;

public class RevisionChecklistStateRepositoryTests
{
    private static CancellationToken CancellationToken => TestContext.Current.CancellationToken;

    [Fact]
    public async Task StateRepository_LoadsChecklistsTasksAndSectionsTrackedWithTheirActivationContext()
    {
        await using var dbContext = TestCertContextFactory.CreateSqlite();
        var services = TestServiceProviderFactory.Create(dbContext);
        var seeded = await ApprovalAsync(dbContext);
        // Reuses the seeded approval's lookup ids, so this second approval needs no new type,
        // status or frequency rows.
        var other = new ProductApproval { Number = "2302", Name = "Vegg", ApprovalTypeId = seeded.Approval.ApprovalTypeId, ApprovalStatusId = seeded.Approval.ApprovalStatusId,
            InspectionFrequencyId = seeded.Approval.InspectionFrequencyId, ControlFrequencyId = seeded.Approval.ControlFrequencyId };
        var checklist = await RevisionChecklistRepositoryTests.CreateFromFiveYearTemplateAsync(dbContext, services, seeded.Approval.Id);
        dbContext.RevisionChecklists.AddRange(
            new RevisionChecklist { ApprovalId = seeded.Approval.Id, Title = "Forrige", CreatedDate = Now.AddYears(-5) },
            new RevisionChecklist { Approval = other, Title = "Annen", CreatedDate = Now, IsActive = true });
        await dbContext.SaveChangesAsync(CancellationToken);
        // After clearing, every entity edited below must come from the repository's own queries
        // rather than from the tracker's cached copies left by seeding.
        dbContext.ChangeTracker.Clear();
        var state = services.GetRequiredService<IRevisionChecklistStateRepository>();
        // The first task of the third section; its description is asserted further down.
        var taskId = checklist.Sections[2].Tasks[0].Id;

        var activation = (await state.GetChecklistActivationContextAsync(checklist.Id, CancellationToken))!.Value;
        var taskActivation = (await state.GetTaskActivationContextAsync(taskId, CancellationToken))!.Value;
        // No Update or Attach call follows. The flag reaches the database only because the
        // activation context returns a tracked checklist.
        activation.Checklist.IsActive = false;
        (await state.GetChecklistForUpdateAsync(checklist.Id, CancellationToken))!.CompletedBy = "rolf";
        (await state.GetTaskForUpdateAsync(taskId, CancellationToken))!.CompletedAt = Now;
        (await state.GetSectionForUpdateAsync(checklist.Sections[2].Id, CancellationToken))!.IsNotRelevant = true;
        await dbContext.SaveChangesAsync(CancellationToken);

        // Two titles are expected: the template-built checklist and "Forrige". "Annen" sits on the
        // other approval and is left out.
        activation.ActivationContext.Select(candidate => candidate.Title).ShouldBe(["Standard 5-års revisjon", "Forrige"], ignoreOrder: true);
        taskActivation.Task.Description.ShouldBe("Gjennomfør brannvurdering i henhold til veileder (brann.veileder@org.example)");
        // The task context carries all 32 tasks of the checklist that the task belongs to.
        taskActivation.ChecklistTasks.Count.ShouldBe(32);
        // AsNoTracking reads the stored row instead of returning the tracked instance that was
        // just edited.
        var saved = await dbContext.RevisionChecklists.AsNoTracking().SingleAsync(candidate => candidate.Id == checklist.Id, CancellationToken);
        (saved.IsActive, saved.CompletedBy).ShouldBe((false, "rolf"));
        (await dbContext.RevisionChecklistTasks.AsNoTracking().SingleAsync(task => task.Id == taskId, CancellationToken)).CompletedAt.ShouldBe(Now);
        (await dbContext.RevisionChecklistSections.AsNoTracking().SingleAsync(section => section.Id == checklist.Sections[2].Id, CancellationToken)).IsNotRelevant.ShouldBeTrue();
        (await state.GetChecklistActivationContextAsync(999, CancellationToken)).ShouldBeNull();
        (await state.GetTaskActivationContextAsync(999, CancellationToken)).ShouldBeNull();
        (await state.GetSectionForUpdateAsync(999, CancellationToken)).ShouldBeNull();
    }
}
