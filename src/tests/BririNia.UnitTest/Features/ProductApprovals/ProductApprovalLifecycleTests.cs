/*
 * Seeds six approvals expiring around one day and checks three services against them on SQLite:
 * the notification candidate query, the expiry repository and the notification state writer. Each
 * seeded approval differs from the eligible one in a single field, so every expected exclusion
 * points to one rule.
 */
using BririNia.Application.Features.ProductApprovals;
using BririNia.Domain.Model;
using BririNia.Domain.Utility;
using BririNia.Persistence.Model;
using BririNia.UnitTest.TestSupport;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;

namespace BririNia.UnitTest.Features.ProductApprovals;

public class ProductApprovalLifecycleTests
{
    /// <summary>
    /// Day is midnight, but the seeded valid-to is 13:00 that day. The queries therefore have to
    /// match on the calendar day.
    /// </summary>
    private static readonly DateTime Day = new(2026, 9, 30);

    // Approvals expiring on Day: one eligible, one under revision, and one each without officer, holder name or valid status,
    // or expiring the day after.
    private static async Task<(CertContext DbContext, Dictionary<string, ProductApproval> Approvals, ProductGroup Group)> SeedAsync()
    {
        // The caller takes ownership of the context and disposes it with await using.
        var dbContext = TestCertContextFactory.CreateSqlite();
        var officer = ProductApprovalSeed.Employee(dbContext, "Anne", "Ansvarlig");
        var holder = new Company { Name = "Vindu AS" };
        // A holder whose name is empty should count as having no holder name.
        var unnamed = new Company { Name = "" };
        // Status Id 2 is the one the exclusion checks rely on; the other approvals keep the seed's
        // status.
        var invalid = new ApprovalStatus { Id = 2, Name = "Ugyldig" };
        var group = new ProductGroup { Name = "Vinduer" };
        // Expiring sets officer, holder and a 13:00 valid-to on Day. Each dictionary entry then
        // overrides one of these, or adds the under-revision flags.
        void Expiring(ProductApproval a) { a.ApprovalOfficer = officer; a.Holder = holder; a.ValidToDate = Day.AddHours(13); }
        var approvals = new Dictionary<string, ProductApproval>
        {
            ["eligible"] = ProductApprovalSeed.Approval(dbContext, ApprovalTypeId.Enk, "0001", Expiring),
            ["underRevision"] = ProductApprovalSeed.Approval(dbContext, ApprovalTypeId.Ekom, "0002", a => { Expiring(a); a.UnderRevision = true; a.RevisionOfficer = officer; }),
            ["noOfficer"] = ProductApprovalSeed.Approval(dbContext, ApprovalTypeId.Enk, "0003", a => { Expiring(a); a.ApprovalOfficer = null; }),
            ["unnamedHolder"] = ProductApprovalSeed.Approval(dbContext, ApprovalTypeId.Enk, "0004", a => { Expiring(a); a.Holder = unnamed; }),
            ["invalid"] = ProductApprovalSeed.Approval(dbContext, ApprovalTypeId.Enk, "0005", a => { Expiring(a); a.ApprovalStatus = invalid; }),
            ["nextDay"] = ProductApprovalSeed.Approval(dbContext, ApprovalTypeId.Enk, "0006", a => { Expiring(a); a.ValidToDate = Day.AddDays(1); }),
        };
        // Only the eligible approval is linked to the group, which is checked on the expired DTO.
        dbContext.ProductApprovalProductGroups.Add(new ProductApprovalProductGroup { ProductApproval = approvals["eligible"], ProductGroup = group });
        await dbContext.SaveChangesAsync(TestContext.Current.CancellationToken);
        return (dbContext, approvals, group);
    }

    [Fact]
    public async Task NotificationCandidatesAndExpiry_TakeTheValidApprovalsWithOfficerAndHolderExpiringThatDay()
    {
        var token = TestContext.Current.CancellationToken;
        var (dbContext, approvals, group) = await SeedAsync();
        await using var _ = dbContext;
        var services = TestServiceProviderFactory.Create(dbContext);
        var candidates = services.GetRequiredService<IProductApprovalNotificationCandidateQuery>();
        var expiry = services.GetRequiredService<IProductApprovalExpiryRepository>();

        // Asked at 08:00, the eligible approval still matches despite its 13:00 valid-to. The
        // under-revision approval has officer, holder and status, yet it is expected to be left
        // out.
        var eligibleIds = await candidates.GetEligibleApprovalIdsAsync(Day.AddHours(8), token);
        // With ApprovalTypeId.None the Enk approval is still found, so None does not limit the
        // result to one type here. The Ekom query is empty, which shows GetExpired leaves out the
        // under-revision approval.
        var expired = await expiry.GetExpired(Day, ApprovalTypeId.None, token);
        var expiredOfOtherType = await expiry.GetExpired(Day, ApprovalTypeId.Ekom, token);
        // Under-revision expiry is asked per type. Ekom finds the flagged approval; Enk finds
        // nothing.
        var underRevision = await expiry.GetUnderRevisionExpiring(Day, ApprovalTypeId.Ekom, token);

        eligibleIds.ShouldBe([approvals["eligible"].Id]);
        var dto = expired.ShouldHaveSingleItem();
        (dto.Id, dto.Holder!.Name, dto.ApprovalType!.Code, dto.ApprovalOfficerId).ShouldBe((approvals["eligible"].Id, "Vindu AS", "ENK", approvals["eligible"].ApprovalOfficerId));
        dto.ProductGroups.Select(g => (g.Id, g.Name)).ShouldBe([(group.Id, "Vinduer")]);
        expiredOfOtherType.ShouldBeEmpty();
        underRevision.Select(a => (a.Id, a.UnderRevision, a.RevisionOfficer!.LastName)).ShouldBe([(approvals["underRevision"].Id, true, "Ansvarlig")]);
        (await expiry.GetUnderRevisionExpiring(Day, ApprovalTypeId.Enk, token)).ShouldBeEmpty();
    }

    [Fact]
    public async Task NotificationStateWriter_SetsStatusesAndRenewalSentDates()
    {
        var token = TestContext.Current.CancellationToken;
        var (dbContext, approvals, _) = await SeedAsync();
        await using var _ = dbContext;
        var writer = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IProductApprovalNotificationStateWriter>();
        int eligible = approvals["eligible"].Id, nextDay = approvals["nextDay"].Id;
        var sentAt = new DateTime(2026, 6, 30, 7, 0, 0);

        // 999 does not exist, so only one status row changes. Both approvals get the sent date,
        // giving 2. Empty id lists change nothing and return 0.
        var statuses = await writer.SetApprovalStatusesAsync([eligible, 999], 2, token);
        var sent = await writer.SetRenewalSentDatesAsync([eligible, nextDay], sentAt, token);

        (statuses, sent).ShouldBe((1, 2));
        (await writer.SetApprovalStatusesAsync([], 2, token), await writer.SetRenewalSentDatesAsync([], sentAt, token)).ShouldBe((0, 0));
        // AsNoTracking reads the stored values. The writer's changes are checked in the database,
        // not in the entities this context already tracks.
        var stored = await dbContext.ProductApprovals.AsNoTracking()
            .Where(a => a.Id == eligible || a.Id == nextDay)
            .OrderBy(a => a.Id)
            .Select(a => new { a.ApprovalStatusId, a.RenewalSentDate, HasStatusDate = a.StatusDate != null })
            .ToListAsync(token);
        // The eligible approval has status 2 with a StatusDate set. The next-day approval keeps
        // status 1 with no StatusDate, but both got the renewal sent date.
        stored.ShouldBe([new { ApprovalStatusId = 2, RenewalSentDate = (DateTime?)sentAt, HasStatusDate = true }, new { ApprovalStatusId = 1, RenewalSentDate = (DateTime?)sentAt, HasStatusDate = false }]);
    }
}
