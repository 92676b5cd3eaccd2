/*
 * Tests creating, listing, updating, recalculating and deleting revision checklists through the
 * query, mutation, state and deletion repositories. Creation and updates are staged into the
 * shared SQLite context and written by the test's SaveChangesAsync. The change tracker is cleared
 * before read-back, so results come from the database and not from tracked objects.
 * CreateFromFiveYearTemplateAsync is shared with the entry repository tests, and most tests here
 * start from its eleven-section checklist.
 */
using BririNia.Application.Features.RevisionChecklists;
using BririNia.Domain.Model;
using BririNia.Domain.Utility;
using BririNia.Persistence.Model;
using BririNia.Persistence.Model.Entities;
using BririNia.UnitTest.TestSupport;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;
using static BririNia.UnitTest.Features.RevisionChecklists.RevisionChecklistSeed;

namespace BririNia.UnitTest.Features.RevisionChecklists;

public class RevisionChecklistRepositoryTests
{
    /// <summary>
    /// Every query and save in these tests uses the current test's token.
    /// </summary>
    private static CancellationToken CancellationToken => TestContext.Current.CancellationToken;

    // Creates the approval's checklist from its five-year template, as the revision portfolio does, and reads it back.
    internal static async Task<RevisionChecklistDto> CreateFromFiveYearTemplateAsync(CertContext dbContext, IServiceProvider services, int approvalId)
    {
        // The approval context supplies the approval type, and the five-year template is looked up
        // by that type.
        var portfolio = services.GetRequiredService<IRevisionPortfolioChecklistQuery>();
        var approval = await portfolio.GetApprovalContextAsync(approvalId, CancellationToken);
        var template = await portfolio.GetFiveYearTemplateAsync(approval!.ApprovalTypeId, CancellationToken);
        // The template is turned into a create DTO for this approval and staged as active, with
        // Now as its date and "rolf" as creator. Nothing is written until the save below.
        var checklist = services.GetRequiredService<IRevisionChecklistMutationRepository>()
            .StageCreateRevisionChecklist(FromTemplate(template!, approvalId), Now, isActive: true, "rolf");
        await dbContext.SaveChangesAsync(CancellationToken);
        // Clearing the tracker makes the read-back load sections and tasks from the database, not
        // from the objects just staged.
        dbContext.ChangeTracker.Clear();
        return (await services.GetRequiredService<IRevisionChecklistQuery>().GetRevisionChecklistAsync(checklist.Id, CancellationToken))!;
    }

    [Fact]
    public async Task StageCreateRevisionChecklist_FromTheFiveYearTemplate_ReadsBackWithApprovalSectionsAndTasks()
    {
        await using var dbContext = TestCertContextFactory.CreateSqlite();
        var services = TestServiceProviderFactory.Create(dbContext);
        var seeded = await ApprovalAsync(dbContext);
        var portfolio = services.GetRequiredService<IRevisionPortfolioChecklistQuery>();
        // Before creation, the approval context reports type, head of research, officer and
        // automatic routing, and no checklist exists yet.
        var query = services.GetRequiredService<IRevisionChecklistQuery>();

        (await portfolio.GetApprovalContextAsync(seeded.Approval.Id, CancellationToken)).ShouldBe(new RevisionPortfolioApprovalContext(
            seeded.Approval.Id, ApprovalTypeId.TechnicalApproval, seeded.HeadOfResearch.Id, seeded.RevisionOfficer.Id, RevisionPortfolioRoutingMode.Automatic));
        (await query.AnyChecklistForApprovalAsync(seeded.Approval.Id, CancellationToken)).ShouldBeFalse();

        var checklist = await CreateFromFiveYearTemplateAsync(dbContext, services, seeded.Approval.Id);

        checklist.Title.ShouldBe("Standard 5-års revisjon");
        checklist.IsActive.ShouldBeTrue();
        checklist.CreatedDate.ShouldBe(Now);
        checklist.Approval!.Number.ShouldBe("2301");
        checklist.Approval.ApprovalType!.Code.ShouldBe("TG");
        checklist.Approval.RevisionOfficer!.LastName.ShouldBe("Revisor");
        // The template yields sections numbered 1 to 11 in order. Each one is locked, marked as
        // from the template and linked to the new checklist.
        checklist.Sections.Select(section => section.SectionNumber).ShouldBe(Enumerable.Range(1, 11));
        checklist.Sections.ShouldAllBe(section => section.IsLocked && section.IsFromTemplate && section.RevisionChecklistId == checklist.Id);
        var start = checklist.Sections[0];
        start.Title.ShouldBe("Oppstart");
        // The first section holds six tasks ordered 1 to 6. Its first task is assigned to and
        // owned by the holder and is not internal.
        start.Tasks.Select(task => task.Order).ShouldBe([1, 2, 3, 4, 5, 6]);
        start.Tasks[0].ShouldSatisfyAllConditions(
            task => task.Description.ShouldBe("Skjema for 5-års revisjon"),
            task => task.AssignedTo.ShouldBe("Innehaver"),
            task => task.Owner.ShouldBe("Innehaver"),
            task => task.IsInternal.ShouldBeFalse());
        // The sections hold 32 tasks in all. The checks after this show that the portfolio finds
        // the checklist and that a product approval with this id exists. A person approval with
        // the same id does not exist, and an unknown checklist id returns null.
        checklist.Sections.Sum(section => section.Tasks.Count).ShouldBe(32);
        (await portfolio.GetExistingChecklistAsync(seeded.Approval.Id, CancellationToken))!.Id.ShouldBe(checklist.Id);
        (await query.AnyChecklistForApprovalAsync(seeded.Approval.Id, CancellationToken)).ShouldBeTrue();
        (await query.ProductApprovalExistsAsync(seeded.Approval.Id, CancellationToken)).ShouldBeTrue();
        (await query.PersonApprovalExistsAsync(seeded.Approval.Id, CancellationToken)).ShouldBeFalse();
        (await query.GetRevisionChecklistAsync(checklist.Id + 1, CancellationToken)).ShouldBeNull();
    }

    [Theory]
    [InlineData("number", "230", 1)]
    [InlineData("number", "999", 0)]
    [InlineData("type", "Enk", 0)]
    [InlineData("createdBy", "rol", 1)]
    [InlineData("leaderName", "Revisor", 1)]
    [InlineData("leaderEmail", "kine@", 0)]
    [InlineData("leaderUserName", "rolf", 1)]
    public async Task GetRevisionChecklistsAsync_FiltersOnTheApprovalAndItsRevisionOfficer(string field, string value, int expected)
    {
        await using var dbContext = TestCertContextFactory.CreateSqlite();
        var services = TestServiceProviderFactory.Create(dbContext);
        var seeded = await ApprovalAsync(dbContext);
        // A bare checklist without sections is enough for the list filters.
        dbContext.RevisionChecklists.Add(new RevisionChecklist { ApprovalId = seeded.Approval.Id, Title = "Revisjon", CreatedBy = "rolf", CreatedDate = Now, IsActive = true });
        await dbContext.SaveChangesAsync(CancellationToken);
        // Each case sets one filter field. Any field not named above falls to the project leader's
        // user name.
        var filter = field switch
        {
            "number" => new RevisionChecklistFilterDto { ApprovalNumber = value },
            "type" => new RevisionChecklistFilterDto { ApprovalTypeId = Enum.Parse<ApprovalTypeId>(value) },
            "createdBy" => new RevisionChecklistFilterDto { CreatedBy = value },
            "leaderName" => new RevisionChecklistFilterDto { ProjectLeaderName = value },
            "leaderEmail" => new RevisionChecklistFilterDto { ProjectLeaderEmail = value },
            _ => new RevisionChecklistFilterDto { ProjectLeaderUserName = value }
        };

        var checklists = await services.GetRequiredService<IRevisionChecklistQuery>().GetRevisionChecklistsAsync(filter, CancellationToken);

        // A partial number ("230") and a user name prefix ("rol") both match. Another approval
        // type or an email that is not the officer's matches nothing.
        checklists.Count.ShouldBe(expected);
    }

    [Fact]
    public async Task StageUpdateRevisionChecklist_MarksSectionsNotRelevantAndTasksDoneAndSigned()
    {
        await using var dbContext = TestCertContextFactory.CreateSqlite();
        var services = TestServiceProviderFactory.Create(dbContext);
        var seeded = await ApprovalAsync(dbContext);
        var checklist = await CreateFromFiveYearTemplateAsync(dbContext, services, seeded.Approval.Id);
        var mutation = services.GetRequiredService<IRevisionChecklistMutationRepository>();
        // The update starts from the saved checklist, so only the changes below differ from it.
        var update = ToUpdate(checklist);
        update.InternalNote = "Kunden er varslet";
        update.Sections[1].IsNotRelevant = true;
        // This is the second task of the first, template-made section.
        var task = update.Sections[0].Tasks[1];
        task.CompletedAt = Now;
        task.ProjectLeaderApproved = true;
        // The new description is not saved: the task keeps its template text, as the result below
        // shows.
        task.Description = "Ny tekst";

        var context = await mutation.GetRevisionChecklistUpdateContextAsync(checklist.Id, CancellationToken);
        // The staging time, an hour after Now, becomes the project leader's approval time, and the
        // user name becomes its signer.
        mutation.StageUpdateRevisionChecklist(context!, update, Now.AddHours(1), "rolf");
        await dbContext.SaveChangesAsync(CancellationToken);

        var result = await services.GetRequiredService<IRevisionChecklistQuery>().GetRevisionChecklistAsync(checklist.Id, CancellationToken);
        result!.InternalNote.ShouldBe("Kunden er varslet");
        // Only the second section is marked not relevant.
        result.Sections.Select(section => section.IsNotRelevant).ShouldBe(Enumerable.Range(1, 11).Select(number => number == 2));
        // The completion time keeps the update's value, and no quality assurer approval is set. An
        // unknown checklist id gives no update context.
        result.Sections[0].Tasks[1].ShouldSatisfyAllConditions(
            saved => saved.CompletedAt.ShouldBe(Now),
            saved => saved.ProjectLeaderApproved.ShouldBeTrue(),
            saved => saved.ProjectLeaderApprovedBy.ShouldBe("rolf"),
            saved => saved.ProjectLeaderApprovedAt.ShouldBe(Now.AddHours(1)),
            saved => saved.QualityAssurerApprovedBy.ShouldBeNull(),
            saved => saved.Description.ShouldBe("Gjennomgang av skjema for 5-års revisjon"));
        (await mutation.GetRevisionChecklistUpdateContextAsync(checklist.Id + 1, CancellationToken)).ShouldBeNull();
    }

    // A locked (five-year) section keeps its title and stays when an update leaves it out; an own section follows the update,
    // and stays while it holds a locked task.
    [Theory]
    [InlineData(true, true, "Oppstart", 2)]
    [InlineData(false, false, "Endret", 1)]
    [InlineData(false, true, "Endret", 2)]
    public async Task StageUpdateRevisionChecklist_LockedSectionsKeepTitleAndStay(bool locked, bool taskLocked, string expectedTitle, int expectedSections)
    {
        await using var dbContext = TestCertContextFactory.CreateSqlite();
        var services = TestServiceProviderFactory.Create(dbContext);
        var seeded = await ApprovalAsync(dbContext);
        var mutation = services.GetRequiredService<IRevisionChecklistMutationRepository>();
        var query = services.GetRequiredService<IRevisionChecklistQuery>();
        // The first section's locked flags follow the case; the second section is plain and has no
        // tasks.
        var created = mutation.StageCreateRevisionChecklist(new RevisionChecklistCreateDto
        {
            ApprovalId = seeded.Approval.Id,
            Sections =
            [
                new() { SectionNumber = 1, Title = "Oppstart", IsLocked = locked, IsFromTemplate = locked, Tasks = [new() { Description = "Skjema", IsLocked = taskLocked, Order = 1 }] },
                new() { SectionNumber = 2, Title = "Arkivering" }
            ]
        }, Now, isActive: true, "rolf");
        await dbContext.SaveChangesAsync(CancellationToken);
        dbContext.ChangeTracker.Clear();

        // Each round reloads the checklist, applies one change, stages it against a fresh update
        // context, saves and clears the tracker. Every round therefore starts from database state.
        async Task<RevisionChecklistDto> UpdateAsync(Action<RevisionChecklistUpdateDto> change)
        {
            var update = ToUpdate((await query.GetRevisionChecklistAsync(created.Id, CancellationToken))!);
            change(update);
            mutation.StageUpdateRevisionChecklist((await mutation.GetRevisionChecklistUpdateContextAsync(created.Id, CancellationToken))!, update, Now, "rolf");
            await dbContext.SaveChangesAsync(CancellationToken);
            dbContext.ChangeTracker.Clear();
            return (await query.GetRevisionChecklistAsync(created.Id, CancellationToken))!;
        }

        (await UpdateAsync(update => update.Sections[0].Title = "Endret")).Sections[0].Title.ShouldBe(expectedTitle);
        // The first round renamed the first section, and only a locked section keeps "Oppstart".
        // This round drops the first section from the update. It stays when locked or when it
        // holds a locked task, so two sections remain; otherwise it is deleted and one remains.
        var result = await UpdateAsync(update => update.Sections.RemoveAt(0));

        result.Sections.Count.ShouldBe(expectedSections);
        // When nothing was locked, the first section is the former second one, which has no tasks.
        result.Sections[0].Tasks.Select(task => task.Description).ShouldBe(taskLocked ? ["Skjema"] : []);
    }

    // The holder's first pending task is the one active task; completing it moves the mark to the holder's next.
    [Fact]
    public async Task StageActiveTaskRecalculationAsync_ActivatesTheHoldersFirstPendingTask()
    {
        await using var dbContext = TestCertContextFactory.CreateSqlite();
        var services = TestServiceProviderFactory.Create(dbContext);
        var seeded = await ApprovalAsync(dbContext);
        var checklist = await CreateFromFiveYearTemplateAsync(dbContext, services, seeded.Approval.Id);
        var mutation = services.GetRequiredService<IRevisionChecklistMutationRepository>();
        // Stages the recalculation, saves it and returns the descriptions of every task then
        // marked active.
        async Task<string[]> RecalculateAsync()
        {
            await mutation.StageActiveTaskRecalculationAsync(checklist.Id, CancellationToken);
            await dbContext.SaveChangesAsync(CancellationToken);
            return await dbContext.RevisionChecklistTasks.Where(task => task.IsActive).Select(task => task.Description).ToArrayAsync(CancellationToken);
        }

        (await RecalculateAsync()).ShouldBe(["Skjema for 5-års revisjon"]);
        // The state repository's task is tracked, so setting its completion time is saved by the
        // next recalculation's save. That recalculation then moves the active mark to another
        // holder task.
        var state = services.GetRequiredService<IRevisionChecklistStateRepository>();
        (await state.GetTaskForUpdateAsync(checklist.Sections[0].Tasks[0].Id, CancellationToken))!.CompletedAt = Now;
        (await RecalculateAsync()).ShouldBe(["Sende inn egendeklarering miljø"]);
    }

    [Fact]
    public async Task StageDeleteRevisionChecklist_ReportsWhatTheChecklistHoldsAndDeletesItWithItsSections()
    {
        await using var dbContext = TestCertContextFactory.CreateSqlite();
        var services = TestServiceProviderFactory.Create(dbContext);
        var seeded = await ApprovalAsync(dbContext);
        var checklist = await CreateFromFiveYearTemplateAsync(dbContext, services, seeded.Approval.Id);
        var deletion = services.GetRequiredService<IRevisionChecklistDeletionStagingRepository>();
        // A newly created checklist reports no messages, no progress tasks and no not-relevant
        // sections.
        var fresh = await deletion.GetRevisionChecklistDeletionContextAsync(checklist.Id, CancellationToken);
        fresh!.Value.ShouldSatisfyAllConditions(
            context => context.HasMessages.ShouldBeFalse(),
            context => context.HasProgressTasks.ShouldBeFalse(),
            context => context.HasNotRelevantSections.ShouldBeFalse());
        // This message has a storage key and gets a reply and a notification. A third message sits
        // in the second section.
        var notified = new RevisionChecklistTaskMessage { RevisionChecklistSectionId = checklist.Sections[0].Id, AuthorEmail = "rolf@org.example", ExternalComment = "Vedlegg", CreatedAt = Now, StorageKey = "checklists/1/a.pdf" };
        dbContext.RevisionChecklistTaskMessages.AddRange(
            notified,
            new RevisionChecklistTaskMessage { RevisionChecklistSectionId = checklist.Sections[0].Id, AuthorEmail = "kunde@fjordbygg.example", ExternalComment = "Svar", CreatedAt = Now, ReplyToMessage = notified },
            new RevisionChecklistTaskMessage { RevisionChecklistSectionId = checklist.Sections[1].Id, AuthorEmail = "rolf@org.example", ExternalComment = "Tekst", CreatedAt = Now });
        dbContext.UserNotifications.Add(new RevisionChecklistMessageNotification
        {
            RevisionChecklistTaskMessage = notified, RecipientEmployeeId = seeded.HeadOfResearch.Id, ProductApprovalId = seeded.Approval.Id,
            ApprovalLabel = "TG 2301", ApprovalName = "Godkjenning", ActorDisplayName = "Rolf Revisor", NoteSnippet = "Vedlegg"
        });
        (await dbContext.RevisionChecklistTasks.FirstAsync(CancellationToken)).IsNotRelevant = true;
        (await dbContext.RevisionChecklistSections.FirstAsync(CancellationToken)).IsNotRelevant = true;
        // The first task and first section were set not relevant just above, and this save writes
        // them with the messages and the notification.
        await dbContext.SaveChangesAsync(CancellationToken);
        dbContext.ChangeTracker.Clear();

        // The deletion context is read before deleting, so its flags and storage keys describe the
        // checklist as it was.
        var context = (await deletion.GetRevisionChecklistDeletionContextAsync(checklist.Id, CancellationToken))!.Value;
        // The checks below show that everything under the checklist goes with it: sections, tasks,
        // all three messages including the reply, and the notification. Only the one message with
        // a storage key is listed in SectionStorageKeys, and afterwards no deletion context is
        // found.
        deletion.StageDeleteRevisionChecklist(context.Checklist);
        await dbContext.SaveChangesAsync(CancellationToken);

        context.ShouldSatisfyAllConditions(
            _ => context.HasMessages.ShouldBeTrue(),
            _ => context.HasProgressTasks.ShouldBeTrue(),
            _ => context.HasNotRelevantSections.ShouldBeTrue(),
            _ => context.SectionStorageKeys.ShouldBe(["checklists/1/a.pdf"]));
        (await dbContext.RevisionChecklists.CountAsync(CancellationToken)).ShouldBe(0);
        (await dbContext.RevisionChecklistSections.CountAsync(CancellationToken)).ShouldBe(0);
        (await dbContext.RevisionChecklistTasks.CountAsync(CancellationToken)).ShouldBe(0);
        (await dbContext.RevisionChecklistTaskMessages.CountAsync(CancellationToken)).ShouldBe(0);
        (await dbContext.UserNotifications.CountAsync(CancellationToken)).ShouldBe(0);
        (await deletion.GetRevisionChecklistDeletionContextAsync(checklist.Id, CancellationToken)).ShouldBeNull();
    }
}
