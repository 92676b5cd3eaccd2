/*
 * Checks the audit events that saving through the context writes. Each test that expects events
 * creates an AuditTrail, optionally with configuration entries, before creating a SQLite test
 * context, and disposes it when the test ends. The tests check three things. Insert, update and
 * delete each leave one event with JSON old and new values. A FieldsToTrack setting limits which
 * properties of a type are recorded. Without an AuditTrail the context reports auditing disabled
 * and writes nothing.
 */
using BririNia.Domain.Model;
using BririNia.UnitTest.TestSupport;
using Microsoft.EntityFrameworkCore;
using Shouldly;

namespace BririNia.UnitTest.Auditing;

/// <summary>
/// xUnit runs the tests of one collection one at a time, so these audit trail setups never overlap
/// each other.
/// </summary>
[Collection(AuditTrailCollection.Name)]
public class AuditTrailTests
{
    [Fact]
    public async Task Saves_LeaveOneAuditEventPerInsertUpdateAndDelete()
    {
        var cancellationToken = TestContext.Current.CancellationToken;
        using var auditTrail = new AuditTrail();
        await using var dbContext = TestCertContextFactory.CreateSqlite();

        // Three separate saves: insert, rename, delete. Each one is expected to give exactly one
        // event.
        var company = new Company { Name = "Fjordbygg AS", IsActive = true };
        dbContext.Companies.Add(company);
        await dbContext.SaveChangesAsync(cancellationToken);
        company.Name = "Fjordbygg ASA";
        await dbContext.SaveChangesAsync(cancellationToken);
        dbContext.Companies.Remove(company);
        await dbContext.SaveChangesAsync(cancellationToken);

        var events = await dbContext.AuditEvents.AsNoTracking().OrderBy(auditEvent => auditEvent.Id).ToListAsync(cancellationToken);

        // Events are read in Id order, so the actions must appear in the order the saves ran.
        events.Select(auditEvent => auditEvent.Action).ShouldBe(["Insert", "Update", "Delete"]);
        events.ShouldAllBe(auditEvent => auditEvent.TableName == "Companies" && auditEvent.PrimaryKey == company.Id.ToString());
        // Insert and delete events are checked only by substring, since they may hold more columns
        // than the name. The update event must equal exactly the changed column, with camel-cased
        // JSON property names.
        events[0].OldValues.ShouldBeNull();
        events[0].NewValues!.ShouldContain("\"name\":\"Fjordbygg AS\"");
        events[1].OldValues.ShouldBe("{\"name\":\"Fjordbygg AS\"}");
        events[1].NewValues.ShouldBe("{\"name\":\"Fjordbygg ASA\"}");
        events[2].OldValues!.ShouldContain("\"name\":\"Fjordbygg ASA\"");
        events[2].NewValues.ShouldBeNull();
        events.ShouldAllBe(auditEvent => !string.IsNullOrEmpty(auditEvent.ChangedBy));
    }

    [Fact]
    public async Task Saves_OfATrackedType_RecordOnlyItsFieldsToTrack()
    {
        var cancellationToken = TestContext.Current.CancellationToken;
        // Index 0 of FieldsToTrack names the one property recorded for CertifiedPerson.
        using var auditTrail = new AuditTrail(new Dictionary<string, string?>
        {
            ["AuditEventOptions:CertifiedPerson:FieldsToTrack:0"] = "FirstName"
        });
        await using var dbContext = TestCertContextFactory.CreateSqlite();

        var person = new CertifiedPerson { FirstName = "Kari", LastName = "Nordmann", City = "Bergen" };
        dbContext.Add(person);
        await dbContext.SaveChangesAsync(cancellationToken);
        // City is not tracked, so this update must leave no event. SingleAsync below would throw
        // if a second event existed.
        person.City = "Oslo";
        await dbContext.SaveChangesAsync(cancellationToken);

        var auditEvent = await dbContext.AuditEvents.AsNoTracking().SingleAsync(cancellationToken);

        auditEvent.TableName.ShouldBe("People");
        auditEvent.Action.ShouldBe("Insert");
        auditEvent.NewValues.ShouldBe("{\"firstName\":\"Kari\"}");
    }

    [Fact]
    public async Task Saves_WithTheAuditTrailOff_LeaveNoAuditEvent()
    {
        // No AuditTrail is created here, which is the condition under which AuditDisabled reads
        // true.
        await using var dbContext = TestCertContextFactory.CreateSqlite();

        dbContext.Companies.Add(new Company { Name = "Fjordbygg AS" });
        await dbContext.SaveChangesAsync(TestContext.Current.CancellationToken);

        dbContext.AuditDisabled.ShouldBeTrue();
        (await dbContext.AuditEvents.CountAsync(TestContext.Current.CancellationToken)).ShouldBe(0);
    }
}
