/*
 * Checks the audit event list query and the person-approval history query against audit rows
 * written while a class fixture saves two person approvals with an AuditTrail in use. The fixture
 * builds one SQLite context for the whole class, and every test only reads from it. The collection
 * attribute puts the class in AuditTrailCollection, so xUnit does not run it in parallel with
 * other classes in that collection. The tests cover filtering by table, key, action and user,
 * approval reference, date range, newest-first paging, and the history of one approval with or
 * without its certified person.
 */
using BririNia.Application.Features.AuditEvents;
using BririNia.Domain.Model;
using BririNia.Domain.Utility;
using BririNia.Persistence.Model;
using BririNia.UnitTest.TestSupport;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;

namespace BririNia.UnitTest.Features.AuditEvents;

[Collection(AuditTrailCollection.Name)]
public class AuditEventQueriesTests(AuditEventQueriesTests.AuditedApprovals seeded) : IClassFixture<AuditEventQueriesTests.AuditedApprovals>
{
    /// <summary>
    /// The fixture's seeded context, which every test reads.
    /// </summary>
    private readonly CertContext _dbContext = seeded.DbContext;

    [Fact]
    public async Task GetAuditEventsAsync_FiltersByTableKeyActionAndUser_AndNamesTheApprovalAndTheEmployer()
    {
        var cancellationToken = TestContext.Current.CancellationToken;
        // Approval ids are generated on insert, so tests find the approval by its number.
        var approval = _dbContext.PersonApprovals.Single(candidate => candidate.Number == "00123");
        var sut = TestServiceProviderFactory.Create(_dbContext).GetRequiredService<IAuditEventListQuery>();

        var page = await sut.GetAuditEventsAsync(
            tableName: "PersonApprovals",
            primaryKey: approval.Id.ToString(),
            action: "Update",
            changedBy: Environment.UserName,
            cancellationToken: cancellationToken);

        // 00123 has exactly one PersonApprovals update, made when its employer was set. Its
        // person's move is recorded on the People table instead.
        page.TotalCount.ShouldBe(1);
        page.TotalPages.ShouldBe(1);
        var auditEvent = page.Items.ShouldHaveSingleItem();
        auditEvent.ApprovalId.ShouldBe(approval.Id);
        auditEvent.ApprovalKind.ShouldBe("PersonApproval");
        auditEvent.ApprovalNumber.ShouldBe("00123");
        // The display number puts the approval type code "PS" in front of the number.
        auditEvent.ApprovalDisplayNumber.ShouldBe("PS 00123");
        // The employer change is expected to be shown with the company name rather than the id.
        auditEvent.NewValuesDisplay.ShouldNotBeNull()["employerId"].ShouldBe("Fjordbygg AS");
    }

    /// <summary>
    /// Both "00123" and "PS-00123" are expected to match 00123's own rows and its scope insert.
    /// 98765 only has its insert, and 55555 matches no approval. Events are sorted by Id, so the
    /// expected string follows save order.
    /// </summary>
    [Theory]
    [InlineData("00123", "PersonApprovals:Insert PersonApprovalScopes:Insert PersonApprovals:Update")]
    [InlineData("PS-00123", "PersonApprovals:Insert PersonApprovalScopes:Insert PersonApprovals:Update")]
    [InlineData("98765", "PersonApprovals:Insert")]
    [InlineData("55555", "")]
    public async Task GetAuditEventsAsync_ByApprovalReference_KeepsTheEventsOfTheMatchingApprovals(string approvalRef, string expected)
    {
        var sut = TestServiceProviderFactory.Create(_dbContext).GetRequiredService<IAuditEventListQuery>();

        var page = await sut.GetAuditEventsAsync(approvalRef: approvalRef, fetchAll: true, cancellationToken: TestContext.Current.CancellationToken);

        string.Join(" ", page.Items.OrderBy(auditEvent => auditEvent.Id).Select(auditEvent => $"{auditEvent.TableName}:{auditEvent.Action}")).ShouldBe(expected);
    }

    /// <summary>
    /// Each case sets a bound one minute before or after now. The cases expect the fixture's three
    /// PersonApprovals events to fall within the last minute, on the same clock as DateTime.UtcNow.
    /// </summary>
    [Theory]
    [InlineData(-1, null, true)]
    [InlineData(1, null, false)]
    [InlineData(null, 1, true)]
    [InlineData(null, -1, false)]
    public async Task GetAuditEventsAsync_ByDates_KeepsTheEventsBetweenThem(int? fromMinutes, int? toMinutes, bool found)
    {
        var sut = TestServiceProviderFactory.Create(_dbContext).GetRequiredService<IAuditEventListQuery>();
        var now = DateTime.UtcNow;

        var page = await sut.GetAuditEventsAsync(
            tableName: "PersonApprovals",
            fromDate: fromMinutes is { } from ? now.AddMinutes(from) : null,
            toDate: toMinutes is { } to ? now.AddMinutes(to) : null,
            cancellationToken: TestContext.Current.CancellationToken);

        // There are three PersonApprovals events: two inserts and one update.
        page.TotalCount.ShouldBe(found ? 3 : 0);
    }

    [Fact]
    public async Task GetAuditEventsAsync_PagesNewestFirst()
    {
        var sut = TestServiceProviderFactory.Create(_dbContext).GetRequiredService<IAuditEventListQuery>();

        // Three events in pages of two leave one event on page 2. Newest first puts the later
        // update on page 1, so page 2 holds an insert.
        var page = await sut.GetAuditEventsAsync(tableName: "PersonApprovals", page: 2, pageSize: 2, cancellationToken: TestContext.Current.CancellationToken);

        page.TotalCount.ShouldBe(3);
        page.TotalPages.ShouldBe(2);
        page.Items.ShouldHaveSingleItem().Action.ShouldBe("Insert");
    }

    [Fact]
    public async Task GetPersonApprovalHistoryAsync_ReturnsTheApprovalItsScopesAndItsCertifiedPerson()
    {
        var cancellationToken = TestContext.Current.CancellationToken;
        var approval = _dbContext.PersonApprovals.Single(candidate => candidate.Number == "00123");
        var sut = TestServiceProviderFactory.Create(_dbContext).GetRequiredService<IPersonApprovalAuditHistoryQuery>();

        // Passing the certified person id adds that person's People insert and update to the
        // approval's own three events.
        var withPerson = await sut.GetPersonApprovalHistoryAsync(approval.Id, approval.CertifiedPersonId, cancellationToken: cancellationToken);
        var withoutPerson = await sut.GetPersonApprovalHistoryAsync(approval.Id, cancellationToken: cancellationToken);

        // Items are sorted ordinally, because the assertion checks which events are present and
        // not their order.
        withPerson.Items.Select(auditEvent => $"{auditEvent.TableName}:{auditEvent.Action}").Order(StringComparer.Ordinal).ShouldBe(
            ["People:Insert", "People:Update", "PersonApprovalScopes:Insert", "PersonApprovals:Insert", "PersonApprovals:Update"]);
        withoutPerson.TotalCount.ShouldBe(3);
        withoutPerson.Items.ShouldAllBe(auditEvent => auditEvent.ApprovalId == approval.Id);
    }

    /// <summary>
    /// The person is attached through the navigation property, so saving the approval also inserts
    /// the person.
    /// </summary>
    private static PersonApproval NewApproval(string number, CertifiedPerson person) => new()
    {
        Number = number,
        Name = $"{person.FirstName} {person.LastName}",
        ApprovalTypeId = ApprovalTypeId.PersonApproval,
        ApprovalStatusId = 1,
        CertifiedPerson = person
    };

    // Two person approvals saved with the audit trail on: 00123 inserted, given an employer and a scope, its person moved;
    // 98765 only inserted. Each save leaves its AuditEvent rows.
    public sealed class AuditedApprovals : IAsyncLifetime
    {
        public CertContext DbContext { get; private set; } = null!;

        public async ValueTask InitializeAsync()
        {
            var cancellationToken = TestContext.Current.CancellationToken;
            // The using keeps the AuditTrail in place for every save below, and it is disposed
            // when InitializeAsync returns.
            using var auditTrail = new AuditTrail();
            var dbContext = DbContext = TestCertContextFactory.CreateSqlite();

            var employer = new Company { Name = "Fjordbygg AS", IsActive = true };
            var discipline = new ApprovalDiscipline { Name = "Sveising" };
            dbContext.AddRange(
                employer,
                discipline,
                new ApprovalType { Id = ApprovalTypeId.PersonApproval, Code = "PS", Name = "Personsertifikat" },
                new ApprovalStatus { Id = 1, Name = "Gyldig" });
            // This first save gives the discipline the id that the scope below needs.
            await dbContext.SaveChangesAsync(cancellationToken);

            var scope = new Scopes { Name = "MAG", ApprovalDisciplineId = discipline.Id };
            var person = new CertifiedPerson { FirstName = "Kari", LastName = "Nordmann", City = "Bergen" };
            var approval = NewApproval("00123", person);
            dbContext.AddRange(scope, approval, NewApproval("98765", new CertifiedPerson { FirstName = "Ola", LastName = "Hansen" }));
            // Second save: it inserts the scope, both approvals and their persons, which produces
            // the two PersonApprovals inserts.
            await dbContext.SaveChangesAsync(cancellationToken);

            // Third save: setting the employer gives 00123 its one PersonApprovals update, and the
            // scope link gives the PersonApprovalScopes insert.
            approval.EmployerId = employer.Id;
            dbContext.PersonApprovalScopes.Add(new PersonApprovalScope { PersonApprovalId = approval.Id, ScopeId = scope.Id });
            await dbContext.SaveChangesAsync(cancellationToken);

            // Fourth save: the city change gives the People update that appears in the history
            // with the person.
            person.City = "Oslo";
            await dbContext.SaveChangesAsync(cancellationToken);
            // Clearing the tracker makes the tests' reads come from the database.
            dbContext.ChangeTracker.Clear();
        }

        /// <summary>
        /// The context is disposed once, when the class's tests are done.
        /// </summary>
        public ValueTask DisposeAsync() => DbContext.DisposeAsync();
    }
}
