/*
 * Tests the entry repository and entry query for checklist sections. They cover creating text and
 * file entries, reading them and their file data back, staging message notifications to approval
 * employees, and deleting entries together with their notifications. Unknown sections are also
 * checked. Most tests build a full checklist with CreateFromFiveYearTemplateAsync from the
 * repository tests, then resolve repository and query from a provider sharing the test's SQLite
 * context. Who is notified depends on the notification scope, the internal flag, the approval's
 * roles and its portfolio routing, as the final theory checks rule by rule.
 */
using BririNia.Application.Features.Notifications;
using BririNia.Application.Features.RevisionChecklists;
using BririNia.Domain.Model;
using BririNia.Persistence.Model.Entities;
using BririNia.UnitTest.TestSupport;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;
using static BririNia.UnitTest.Features.RevisionChecklists.RevisionChecklistSeed;

namespace BririNia.UnitTest.Features.RevisionChecklists;

public class RevisionChecklistEntryRepositoryTests
{
    private static CancellationToken CancellationToken => TestContext.Current.CancellationToken;

    [Fact]
    public async Task CreateEntriesAsync_WithFiles_SavesOneEntryAFileAndReadsThemBack()
    {
        await using var dbContext = TestCertContextFactory.CreateSqlite();
        var services = TestServiceProviderFactory.Create(dbContext);
        var seeded = await ApprovalAsync(dbContext);
        var checklist = await RevisionChecklistRepositoryTests.CreateFromFiveYearTemplateAsync(dbContext, services, seeded.Approval.Id);
        var section = checklist.Sections[0];
        var repository = services.GetRequiredService<IRevisionChecklistEntryRepository>();
        var query = services.GetRequiredService<IRevisionChecklistEntryQuery>();

        // Two files become two entries with the same text. One has a storage key and no bytes; the
        // other has inline bytes and no key. The author email is passed with spaces around it.
        var created = await repository.CreateEntriesAsync(
            section.Id,
            section.Tasks[0].Id,
            "Skjema vedlagt",
            isInternal: false,
            replyToMessageId: null,
            [new("Skjema.PDF", "application/pdf", "checklists/2301/skjema.pdf", null), new("skisse", "image/png", null, [1, 2, 3])],
            "Rolf Revisor",
            " rolf@org.example ",
            notificationScope: null,
            CancellationToken);

        // With no notification scope, creating entries returns no notification emails.
        created!.Notifications.ShouldBeEmpty();
        // The file type of the first entry is the name's extension as written, "PDF". The dotless
        // name "skisse" gets "png", the subtype of its content type.
        created.Entries.Select(entry => entry.FileType).ShouldBe(["PDF", "png"]);
        // Read-back gives the trimmed author email and the first task's description. The entries
        // come back in creation order. File metadata gives the storage key for the first entry and
        // the stored bytes for the second. The storage context gathers approval id, number, holder
        // id, holder name and section id.
        var entries = await query.GetEntriesAsync(section.Id, CancellationToken);
        entries!.ShouldAllBe(entry => entry.Text == "Skjema vedlagt" && entry.AuthorEmail == "rolf@org.example" && entry.TaskDescription == "Skjema for 5-års revisjon");
        entries.Select(entry => entry.FileName).ShouldBe(["Skjema.PDF", "skisse"]);
        (await query.GetEntryAsync(section.Id, entries[1].Id, CancellationToken))!.FileName.ShouldBe("skisse");
        (await query.GetEntryFileMetadataAsync(section.Id, entries[0].Id, CancellationToken))
            .ShouldBe(new RevisionChecklistEntryFileStorageMetadata("checklists/2301/skjema.pdf", "Skjema.PDF", "PDF", null));
        (await query.GetEntryFileMetadataAsync(section.Id, entries[1].Id, CancellationToken))!.FileData.ShouldBe([1, 2, 3]);
        (await query.GetRevisionChecklistAttachmentStorageContextAsync(section.Id, CancellationToken))
            .ShouldBe(new RevisionChecklistAttachmentStorageContext(seeded.Approval.Id, "2301", seeded.Approval.HolderId, "Fjordbygg AS", section.Id));
    }

    [Fact]
    public async Task CreateEntryAsync_AMessage_StagesNotificationsAndDeletingItRemovesThem()
    {
        await using var dbContext = TestCertContextFactory.CreateSqlite();
        var services = TestServiceProviderFactory.Create(dbContext);
        var seeded = await ApprovalAsync(dbContext);
        var checklist = await RevisionChecklistRepositoryTests.CreateFromFiveYearTemplateAsync(dbContext, services, seeded.Approval.Id);
        var sectionId = checklist.Sections[0].Id;
        var repository = services.GetRequiredService<IRevisionChecklistEntryRepository>();
        var query = services.GetRequiredService<IRevisionChecklistEntryQuery>();
        // The scope makes the revision officer the actor, so he gets no email and three of the
        // four employees remain.
        var scope = new UserNotificationVisibilityScope { EmployeeId = seeded.RevisionOfficer.Id };

        // A null task id puts the message on the section rather than on one of its tasks.
        var message = await repository.CreateEntryAsync(sectionId, null, new RevisionChecklistTaskMessageCreateDto { Text = "Husk skjemaet" }, "Rolf Revisor", "rolf@org.example", scope, CancellationToken);
        // Saving here gives the message its database id, which the reply refers to next.
        await dbContext.SaveChangesAsync(CancellationToken);
        // A reply with no scope stages no notifications.
        var reply = await repository.CreateEntryAsync(sectionId, null, new RevisionChecklistTaskMessageCreateDto { Text = "Sendt", ReplyToMessageId = message!.Entry.Id }, "Kunde", "kunde@fjordbygg.example", null, CancellationToken);

        message.Entry.Text.ShouldBe("Husk skjemaet");
        // The recipients are the approval's other three employees. The approval label joins type
        // code and number, for example "TG" and "2301" become "TG 2301". The short text is the
        // whole snippet.
        message.Notifications.Select(email => email.RecipientName).ShouldBe(["Hedda Forsk", "Kine Kvalitet", "Per Prosjekt"], ignoreOrder: true);
        message.Notifications.ShouldAllBe(email => email.ApprovalLabel == "TG 2301" && email.ActorDisplayName == "Rolf Revisor" && email.NoteSnippet == "Husk skjemaet");
        var notifications = await dbContext.UserNotifications.OfType<RevisionChecklistMessageNotification>().ToListAsync(CancellationToken);
        // The saved rows point at the message and record the officer as actor.
        notifications.ShouldAllBe(notification => notification.RevisionChecklistTaskMessageId == message.Entry.Id && notification.ActorEmployeeId == seeded.RevisionOfficer.Id);
        notifications.Count.ShouldBe(3);
        // The reply is linked back to the message and shows the message's text. A text-only
        // message has no file metadata. The original reports replies while the reply exists.
        reply!.Notifications.ShouldBeEmpty();
        (await query.GetEntryAsync(sectionId, reply.Entry.Id, CancellationToken))!.ReplyToMessageId.ShouldBe(message.Entry.Id);
        (await query.GetEntriesAsync(sectionId, CancellationToken))![1].ReplyToMessageText.ShouldBe("Husk skjemaet");
        (await query.GetEntryFileMetadataAsync(sectionId, message.Entry.Id, CancellationToken)).ShouldBeNull();

        (await repository.GetEntryDeletionContextAsync(sectionId, message.Entry.Id, CancellationToken))!.Value.HasReplies.ShouldBeTrue();
        // The reply is deleted first. After the save, the original's context no longer shows
        // replies, and then the original is deleted.
        await repository.StageDeleteEntryAsync((await repository.GetEntryDeletionContextAsync(sectionId, reply.Entry.Id, CancellationToken))!.Value.Entry, CancellationToken);
        await dbContext.SaveChangesAsync(CancellationToken);
        var original = (await repository.GetEntryDeletionContextAsync(sectionId, message.Entry.Id, CancellationToken))!.Value;
        original.HasReplies.ShouldBeFalse();
        // Deleting the original also removes its three notifications, so both the entries and the
        // notification table end empty.
        await repository.StageDeleteEntryAsync(original.Entry, CancellationToken);
        await dbContext.SaveChangesAsync(CancellationToken);

        (await query.GetEntriesAsync(sectionId, CancellationToken))!.ShouldBeEmpty();
        (await dbContext.UserNotifications.CountAsync(CancellationToken)).ShouldBe(0);
    }

    [Fact]
    public async Task EntryCalls_OnAnUnknownSection_ReturnNull()
    {
        // The database is left unseeded, so section 9 does not exist, and each repository and
        // query call returns null for it.
        await using var dbContext = TestCertContextFactory.CreateSqlite();
        var services = TestServiceProviderFactory.Create(dbContext);
        var repository = services.GetRequiredService<IRevisionChecklistEntryRepository>();
        var query = services.GetRequiredService<IRevisionChecklistEntryQuery>();

        (await repository.CreateEntryAsync(9, null, new RevisionChecklistTaskMessageCreateDto { Text = "x" }, "a", "a@b", null, CancellationToken)).ShouldBeNull();
        (await repository.CreateEntriesAsync(9, null, "x", false, null, [], "a", "a@b", null, CancellationToken)).ShouldBeNull();
        (await repository.GetEntryDeletionContextAsync(9, 1, CancellationToken)).ShouldBeNull();
        (await query.GetEntriesAsync(9, CancellationToken)).ShouldBeNull();
        (await query.GetEntryAsync(9, 1, CancellationToken)).ShouldBeNull();
        (await query.GetRevisionChecklistAttachmentStorageContextAsync(9, CancellationToken)).ShouldBeNull();
    }

    // Who hears of a checklist message: the approval's head of research, revision officer, quality assurer and control
    // project manager, each once, not the author, no former employee, and nobody for an approval excluded from the portfolio.
    [Theory]
    [InlineData("actor", new[] { "Forsk", "Kvalitet", "Prosjekt" })]
    [InlineData("formerQualityAssurer", new[] { "Forsk", "Prosjekt", "Revisor" })]
    [InlineData("officerManagesProject", new[] { "Forsk", "Kvalitet", "Revisor" })]
    [InlineData("excluded", new string[0])]
    [InlineData("internal", new string[0])]
    public async Task CreateEntriesAsync_SelectsTheRecipients(string rule, string[] expectedLastNames)
    {
        await using var dbContext = TestCertContextFactory.CreateSqlite();
        var services = TestServiceProviderFactory.Create(dbContext);
        var seeded = await ApprovalAsync(dbContext);
        // A section without tasks is enough, since the messages go on the section.
        var section = new RevisionChecklistSection { Title = "Oppstart", SectionNumber = 1, RevisionChecklist = new RevisionChecklist { ApprovalId = seeded.Approval.Id, CreatedDate = Now } };
        dbContext.RevisionChecklistSections.Add(section);
        // Each rule changes one fact of the seed before the save; "actor" and "internal" change
        // nothing here.
        switch (rule)
        {
            // A former employee gets no email.
            case "formerQualityAssurer": seeded.QualityAssurer.FormerEmployee = true; break;
            // With the officer also managing the control project, he appears once, not twice.
            case "officerManagesProject": seeded.Approval.ControlProject!.ProjectManager = seeded.RevisionOfficer; break;
            // An approval excluded from the portfolio notifies nobody.
            case "excluded": seeded.Approval.RevisionPortfolioRoutingMode = Domain.Utility.RevisionPortfolioRoutingMode.ExcludedFromPortfolio; break;
        }
        await dbContext.SaveChangesAsync(CancellationToken);
        // Only the "actor" rule makes a seeded employee the actor; the other rules pass 0, so the
        // officer stays a recipient.
        var actorId = rule == "actor" ? seeded.RevisionOfficer.Id : 0;

        // The internal flag is set only for the "internal" rule, and then nobody is notified.
        var created = await services.GetRequiredService<IRevisionChecklistEntryRepository>().CreateEntriesAsync(
            section.Id, null, "Melding", rule == "internal", null, [], "Aktør", "aktor@org.example",
            new UserNotificationVisibilityScope { EmployeeId = actorId }, CancellationToken);

        // The last names, taken as the second word of each recipient name, are sorted so staging
        // order does not matter.
        created!.Notifications.Select(email => email.RecipientName.Split(' ')[1]).Order().ShouldBe(expectedLastNames);
    }
}
