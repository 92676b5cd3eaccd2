/*
 * Tests the lookup and notification staging for checklist messages written by people who are not
 * employees, against a SQLite test context holding the shared seed. Each test seeds an approval
 * with one checklist section, adds a task message straight through the context, and resolves the
 * repository from a service provider built on that same context. Because of that shared context,
 * the test's own SaveChangesAsync writes what the repository staged. The fact runs the full find,
 * stage and save cycle and shows a message is found only once; the theory varies one message field
 * per case.
 */
using BririNia.Application.Features.RevisionChecklists;
using BririNia.Domain.Model;
using BririNia.Persistence.Model.Entities;
using BririNia.UnitTest.TestSupport;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;
using static BririNia.UnitTest.Features.RevisionChecklists.RevisionChecklistSeed;

namespace BririNia.UnitTest.Features.RevisionChecklists;

public class HolderChecklistMessageNotificationRepositoryTests
{
    /// <summary>
    /// Every query and save in the tests uses the current test's token, so a cancelled run also
    /// cancels pending database work.
    /// </summary>
    private static CancellationToken CancellationToken => TestContext.Current.CancellationToken;

    /// <summary>
    /// Builds the section and its new checklist as one object graph, so a single save inserts both
    /// and fills section.Id, which each message needs as its section key.
    /// </summary>
    private static async Task<(SeededApproval Seeded, RevisionChecklistSection Section)> SeedAsync(Persistence.Model.CertContext dbContext)
    {
        var seeded = await ApprovalAsync(dbContext);
        var section = new RevisionChecklistSection { Title = "Oppstart", SectionNumber = 1, RevisionChecklist = new RevisionChecklist { ApprovalId = seeded.Approval.Id, CreatedDate = Now } };
        dbContext.RevisionChecklistSections.Add(section);
        await dbContext.SaveChangesAsync(CancellationToken);
        return (seeded, section);
    }

    [Fact]
    public async Task HolderMessages_AreFoundOnceAndNotifyTheApprovalsEmployees()
    {
        await using var dbContext = TestCertContextFactory.CreateSqlite();
        var services = TestServiceProviderFactory.Create(dbContext);
        var (seeded, section) = await SeedAsync(dbContext);
        // The comment is longer than the snippet. The expected snippet is its first 180 characters
        // plus an ellipsis, so 200 'a' characters become 180 'a' characters followed by "…".
        var text = new string('a', 200);
        var snippet = text[..180] + "…";
        var message = new RevisionChecklistTaskMessage { RevisionChecklistSectionId = section.Id, AuthorEmail = "kunde@fjordbygg.example", ExternalComment = text, CreatedAt = Now };
        dbContext.RevisionChecklistTaskMessages.Add(message);
        await dbContext.SaveChangesAsync(CancellationToken);
        var repository = services.GetRequiredService<IHolderChecklistMessageNotificationRepository>();

        // The cut-off is one hour before Now, so a message created at Now falls after it and is
        // picked up.
        var found = await repository.GetUnnotifiedHolderMessagesAsync(Now.AddHours(-1), CancellationToken);
        // The found record holds the message id, the approval id reached through section and
        // checklist, and the author's email exactly as stored.
        found.ShouldBe([new HolderChecklistMessage(message.Id, seeded.Approval.Id, "kunde@fjordbygg.example")]);
        // Staging only adds notification rows to the context, and the save on the next line writes
        // them. The second lookup below depends on those saved rows.
        var emails = await repository.StageHolderMessageNotificationsAsync(found[0], CancellationToken);
        await dbContext.SaveChangesAsync(CancellationToken);

        // One email per recipient employee. Their order is not fixed, so the comparison ignores
        // it.
        emails.Select(email => email.RecipientEmail).ShouldBe(["hedda@org.example", "rolf@org.example", "kine@org.example", "per@org.example"], ignoreOrder: true);
        // The author is no employee, so the actor name shown in every email is the author's email
        // address.
        emails.ShouldAllBe(email => email.ActorDisplayName == "kunde@fjordbygg.example" && email.ApprovalName == "Takelement" && email.NoteSnippet == snippet);
        var notifications = await dbContext.UserNotifications.OfType<RevisionChecklistMessageNotification>().ToListAsync(CancellationToken);
        // The saved rows carry no actor employee, the message's approval id and the message's own
        // creation time.
        notifications.ShouldAllBe(notification => notification.ActorEmployeeId == null && notification.ProductApprovalId == seeded.Approval.Id && notification.CreatedAt == Now);
        // There is one row per recipient. After saving, a second lookup finds nothing, and staging
        // for a record whose message id matches no message returns no emails.
        notifications.Count.ShouldBe(4);
        (await repository.GetUnnotifiedHolderMessagesAsync(Now.AddHours(-1), CancellationToken)).ShouldBeEmpty();
        (await repository.StageHolderMessageNotificationsAsync(found[0] with { MessageId = message.Id + 1 }, CancellationToken)).ShouldBeEmpty();
    }

    // A holder message is a shared (not internal) message, written after the cut-off, by someone who is no employee.
    [Theory]
    [InlineData(false, "kunde@fjordbygg.example", 0, 1)]
    [InlineData(true, "kunde@fjordbygg.example", 0, 0)]
    [InlineData(false, "rolf@org.example", 0, 0)]
    [InlineData(false, "kunde@fjordbygg.example", -2, 0)]
    public async Task GetUnnotifiedHolderMessagesAsync_SelectsSharedMessagesOfNonEmployees(bool isInternal, string author, int hoursFromNow, int expected)
    {
        await using var dbContext = TestCertContextFactory.CreateSqlite();
        var services = TestServiceProviderFactory.Create(dbContext);
        var (_, section) = await SeedAsync(dbContext);
        // Only flag, author and creation time vary between cases; section and text stay the same.
        dbContext.RevisionChecklistTaskMessages.Add(new RevisionChecklistTaskMessage
        {
            RevisionChecklistSectionId = section.Id, AuthorEmail = author, ExternalComment = "Hei", IsInternal = isInternal, CreatedAt = Now.AddHours(hoursFromNow)
        });
        await dbContext.SaveChangesAsync(CancellationToken);

        // With the cut-off one hour back, a message created two hours earlier falls before it.
        var found = await services.GetRequiredService<IHolderChecklistMessageNotificationRepository>().GetUnnotifiedHolderMessagesAsync(Now.AddHours(-1), CancellationToken);

        // Only the first case counts as a holder message. The others fail on one rule each: the
        // message is internal, the author's email belongs to an employee, or the message is older
        // than the cut-off.
        found.Count.ShouldBe(expected);
    }
}
