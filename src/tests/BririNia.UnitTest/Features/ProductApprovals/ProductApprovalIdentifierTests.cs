/*
 * Runs the same add, read and remove tests for the three identifier kinds, gtin, nobb and nrf. For
 * wraps each kind's repository and query, resolved from the test service provider, in the
 * Identifiers record so one test body serves all three. The tests use a SQLite context, and the
 * expected unique-index and foreign-key errors show the database enforces those constraints. Two
 * save interceptors, armed only after seeding, fake a number inserted by another request and a
 * transient timeout.
 */
using BririNia.Application.Common.Contracts;
using BririNia.Application.Features.ProductApprovals;
using BririNia.Domain.Model;
using BririNia.Persistence.Model;
using BririNia.UnitTest.TestSupport;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;

namespace BririNia.UnitTest.Features.ProductApprovals;

public class ProductApprovalIdentifierTests
{
    /// <summary>
    /// For maps "gtin" and "nobb" to their own services and sends any other string, here "nrf", to
    /// the NRF ones.
    /// </summary>
    public static TheoryData<string> Kinds => new() { "gtin", "nobb", "nrf" };

    [Theory]
    [MemberData(nameof(Kinds))]
    public async Task Add_NewExistingBlankAndRepeatedNumbers_LinksEachNumberOnceAndReadsThemBack(string kind)
    {
        await using var dbContext = TestCertContextFactory.CreateSqlite();
        var (approval, _) = await SeedAsync(dbContext);
        var identifiers = For(kind, dbContext);
        // 1000001 is stored up front but not linked. Adding it should link the existing row,
        // reported as Existing, not create a new one.
        dbContext.Add(identifiers.NewIdentifier("1000001"));
        await dbContext.SaveChangesAsync(TestContext.Current.CancellationToken);

        // Trace: " 1000001 " is trimmed and matches the stored row (IsNew false, Existing true).
        // "1000002" is created (IsNew true). "" and "   " are skipped, and the repeated "1000002"
        // is linked only once, so two links come back.
        var added = await identifiers.Add(approval.Id, [" 1000001 ", "1000002", "", "1000002", "   "]);

        added.Select(link => (link.Number, link.IsNew, link.Existing)).ShouldBe([("1000001", false, true), ("1000002", true, false)]);
        (await identifiers.Get(approval.Id)).Select(link => link.Number).Order().ShouldBe(["1000001", "1000002"]);

        // 1000002 is already linked and is left out of the result, so only 1000003 is returned and
        // the approval ends with three links.
        var addedAgain = await identifiers.Add(approval.Id, ["1000002", "1000003"]);

        addedAgain.Select(link => link.Number).ShouldBe(["1000003"]);
        (await identifiers.Get(approval.Id)).Count.ShouldBe(3);
    }

    [Theory]
    [MemberData(nameof(Kinds))]
    public async Task Remove_OneAndSeveral_UnlinksThemAndReportsTheIdsNotLinked(string kind)
    {
        await using var dbContext = TestCertContextFactory.CreateSqlite();
        var (approval, other) = await SeedAsync(dbContext);
        var identifiers = For(kind, dbContext);
        // Each Id is the identifier's own id (GtinId, NobbId or NrfId). Remove and RemoveMany take
        // that id together with the approval id.
        var ids = (await identifiers.Add(approval.Id, ["1000001", "1000002", "1000003"])).Select(link => link.Id).ToArray();
        // The other approval also links 1000002. The last check shows that unlinking it from the
        // first approval leaves this link in place.
        await identifiers.Add(other.Id, ["1000002"]);

        (await identifiers.Remove(approval.Id, ids[0])).ShouldBeTrue();
        (await identifiers.Remove(approval.Id, ids[0])).ShouldBeFalse();
        // ids[0] is already gone. ids[1] and ids[2] are deleted, and the repeated ids[2] is not
        // counted twice, so DeletedCount is 2. Only 999 was never linked, so it is the sole
        // NotFoundId.
        var result = await identifiers.RemoveMany(approval.Id, [ids[1], ids[2], ids[2], 999]);

        result.DeletedCount.ShouldBe(2);
        result.NotFoundIds.ShouldBe([999]);
        (await identifiers.Get(approval.Id)).ShouldBeEmpty();
        (await identifiers.Get(other.Id)).Select(link => link.Number).ShouldBe(["1000002"]);
    }

    [Fact]
    public async Task AddGtins_NumberSavedMeanwhileByAnotherRequest_RetriesAfterTheUniqueIndexViolation()
    {
        var concurrentInsert = new ConcurrentGtinInsert("7090000000001");
        await using var dbContext = TestCertContextFactory.CreateSqlite(concurrentInsert);
        var (approval, _) = await SeedAsync(dbContext);
        // Arming after SeedAsync keeps the seeding save from being intercepted.
        concurrentInsert.Armed = true;

        var added = await For("gtin", dbContext).Add(approval.Id, ["7090000000001"]);

        // Two attempts: the first save collides with the interceptor's row on the unique number
        // index and is retried. The retry succeeds, and the interceptor's row was rolled back, so
        // exactly one Gtin remains.
        concurrentInsert.Attempts.ShouldBe(2);
        added.Select(link => link.Number).ShouldBe(["7090000000001"]);
        (await dbContext.Gtins.CountAsync(TestContext.Current.CancellationToken)).ShouldBe(1);
    }

    [Fact]
    public async Task AddGtins_TransientFailureOnSave_TheExecutionStrategysRetryStagesTheNumberOnce()
    {
        var transientFailure = new TransientSaveFailure();
        // SQL Server's retrying execution strategy is plugged into SQLite so the interceptor's
        // TimeoutException is retried. The final count of one Gtin shows the retry does not stage
        // the number a second time.
        await using var dbContext = TestCertContextFactory.CreateSqlite(
            sqlite => sqlite.ExecutionStrategy(dependencies => new SqlServerRetryingExecutionStrategy(dependencies)), transientFailure);
        var (approval, _) = await SeedAsync(dbContext);
        transientFailure.Armed = true;

        var added = await For("gtin", dbContext).Add(approval.Id, ["7090000000001"]);

        added.Select(link => link.Number).ShouldBe(["7090000000001"]);
        (await dbContext.Gtins.CountAsync(TestContext.Current.CancellationToken)).ShouldBe(1);
    }

    [Fact]
    public async Task AddGtins_UnknownApproval_ExistsIsFalseAndTheForeignKeyViolationIsNotRetried()
    {
        await using var dbContext = TestCertContextFactory.CreateSqlite();
        await SeedAsync(dbContext);
        var gtins = For("gtin", dbContext);

        (await gtins.ApprovalExists(999)).ShouldBeFalse();
        (await gtins.Add(999, ["", "  "])).ShouldBeEmpty();
        // With only blank numbers, nothing is added and the result is empty even for a missing
        // approval. A real number for approval 999 breaks the foreign key and surfaces as
        // DbUpdateException instead of being retried.
        await Should.ThrowAsync<DbUpdateException>(() => gtins.Add(999, ["7090000000001"]));
    }

    [Fact]
    public async Task IsNobbNumberUsed_TrueOnlyWhenAnotherApprovalHoldsTheNumber()
    {
        await using var dbContext = TestCertContextFactory.CreateSqlite();
        var (approval, other) = await SeedAsync(dbContext);
        // This is the Nobb row's id, which the query checks against a given approval.
        var nobbId = (await For("nobb", dbContext).Add(approval.Id, ["12345678"])).Single().Id;
        // The number is used from the other approval's point of view (true), but not from its own
        // holder's (false).
        var query = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IProductApprovalNobbQuery>();

        (await query.IsNobbNumberUsedAsync(other.Id, nobbId, TestContext.Current.CancellationToken)).ShouldBeTrue();
        (await query.IsNobbNumberUsedAsync(approval.Id, nobbId, TestContext.Current.CancellationToken)).ShouldBeFalse();
    }

    /// <summary>
    /// Seeds approvals "20001" and "20002". The second one is used for cross-approval checks.
    /// </summary>
    private static async Task<(ProductApproval Approval, ProductApproval Other)> SeedAsync(CertContext dbContext)
    {
        var approvals = await ApprovalTestData.SeedApprovalsAsync(dbContext, "20001", "20002");
        return (approvals[0], approvals[1]);
    }

    // One identifier kind's registered repository and query, seen through one shape.
    private sealed record Identifiers(
        Func<string, object> NewIdentifier,
        Func<int, string[], Task<List<(int Id, string? Number, bool IsNew, bool Existing)>>> Add,
        Func<int, Task<List<(int Id, string? Number)>>> Get,
        Func<int, int, Task<bool>> Remove,
        Func<int, int[], Task<BulkDeleteResult>> RemoveMany,
        Func<int, Task<bool>> ApprovalExists);

    /// <summary>
    /// Each case projects its kind's link entity, namely the identifier id, the identifier's Number
    /// and the IsNew and Existing flags, into the same tuple shape. The cancellation token is taken
    /// once and captured by every delegate.
    /// </summary>
    private static Identifiers For(string kind, CertContext dbContext)
    {
        var services = TestServiceProviderFactory.Create(dbContext);
        var token = TestContext.Current.CancellationToken;
        switch (kind)
        {
            case "gtin":
            {
                var repository = services.GetRequiredService<IProductApprovalGtinRepository>();
                var query = services.GetRequiredService<IProductApprovalGtinQuery>();
                return new(
                    number => new Gtin { Number = number },
                    async (id, numbers) => (await repository.AddGtinsAsync(id, numbers, token)).Select(l => (l.GtinId, l.Gtin!.Number, l.IsNew, l.Existing)).ToList(),
                    async id => (await query.GetGtinsAsync(id, token)).Select(l => (l.GtinId, l.Gtin!.Number)).ToList(),
                    (id, gtinId) => repository.RemoveGtinAsync(id, gtinId, token),
                    (id, gtinIds) => repository.RemoveGtinsAsync(id, gtinIds, token),
                    id => repository.ProductApprovalExistsAsync(id, token));
            }
            case "nobb":
            {
                var repository = services.GetRequiredService<IProductApprovalNobbRepository>();
                var query = services.GetRequiredService<IProductApprovalNobbQuery>();
                return new(
                    number => new Nobb { Number = number },
                    async (id, numbers) => (await repository.AddNobbsAsync(id, numbers, token)).Select(l => (l.NobbId, l.Nobb!.Number, l.IsNew, l.Existing)).ToList(),
                    async id => (await query.GetNobbsAsync(id, token)).Select(l => (l.NobbId, l.Nobb!.Number)).ToList(),
                    (id, nobbId) => repository.RemoveNobbAsync(id, nobbId, token),
                    (id, nobbIds) => repository.RemoveNobbsAsync(id, nobbIds, token),
                    id => repository.ProductApprovalExistsAsync(id, token));
            }
            default:
            {
                var repository = services.GetRequiredService<IProductApprovalNrfRepository>();
                var query = services.GetRequiredService<IProductApprovalNrfQuery>();
                return new(
                    number => new Nrf { Number = number },
                    async (id, numbers) => (await repository.AddNrfsAsync(id, numbers, token)).Select(l => (l.NrfId, l.Nrf!.Number, l.IsNew, l.Existing)).ToList(),
                    async id => (await query.GetNrfsAsync(id, token)).Select(l => (l.NrfId, l.Nrf!.Number)).ToList(),
                    (id, nrfId) => repository.RemoveNrfAsync(id, nrfId, token),
                    (id, nrfIds) => repository.RemoveNrfsAsync(id, nrfIds, token),
                    id => repository.ProductApprovalExistsAsync(id, token));
            }
        }
    }

    // The first save once armed fails with a timeout, which the SQL Server execution strategy retries.
    private sealed class TransientSaveFailure : SaveChangesInterceptor
    {
        /// <summary>
        /// Armed is one-shot: it is cleared before the throw, so the strategy's retry passes
        /// through untouched.
        /// </summary>
        public bool Armed { get; set; }

        public override ValueTask<InterceptionResult<int>> SavingChangesAsync(
            DbContextEventData eventData,
            InterceptionResult<int> result,
            CancellationToken cancellationToken = default)
        {
            if (Armed)
            {
                Armed = false;
                throw new TimeoutException();
            }

            return ValueTask.FromResult(result);
        }
    }

    // On the first save once armed, another request's GTIN with the same number lands first (in the same transaction, so it rolls back with it).
    private sealed class ConcurrentGtinInsert(string number) : SaveChangesInterceptor
    {
        public bool Armed { get; set; }
        /// <summary>
        /// Attempts counts only saves made while armed. The &amp;&amp; short-circuits, so
        /// Attempts++ runs only when Armed is true.
        /// </summary>
        public int Attempts { get; private set; }

        public override async ValueTask<InterceptionResult<int>> SavingChangesAsync(
            DbContextEventData eventData,
            InterceptionResult<int> result,
            CancellationToken cancellationToken = default)
        {
            // The conflicting row is inserted only on the first armed attempt. The interpolated
            // ExecuteSqlAsync sends the number as a parameter.
            if (Armed && Attempts++ == 0)
            {
                await eventData.Context!.Database.ExecuteSqlAsync($"INSERT INTO Gtins (Number) VALUES ({number})", cancellationToken);
            }

            // The result is returned unchanged, so EF then runs its own insert of the same number,
            // which hits the unique index.
            return result;
        }
    }
}
