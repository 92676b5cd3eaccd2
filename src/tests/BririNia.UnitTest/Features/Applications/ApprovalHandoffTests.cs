/*
 * Checks IUnitOfWork and IApplicationApprovalHandoffGate over an SQLite context. The unit-of-work
 * tests cover committing an operation's changes, rolling back after a throw, and saving without
 * committing inside a transaction the caller already holds. The gate test checks that its SQL
 * Server-only lock statement fails on SQLite before the create callback runs, and that it leaves
 * no transaction, receipt or approval link. Each service comes from a provider built on the test's
 * own context, so the test can inspect that context's CurrentTransaction and query rows through
 * it.
 */
using BririNia.Application.Common.Results;
using BririNia.Application.Common.Transactions;
using BririNia.Application.Features.Applications.ApprovalHandoff;
using BririNia.Domain.Model;
using BririNia.UnitTest.TestSupport;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;
using static BririNia.UnitTest.Features.Applications.ApplicationSeed;

namespace BririNia.UnitTest.Features.Applications;

public class ApprovalHandoffTests
{
    [Fact]
    public async Task UnitOfWork_SavesWhatTheOperationChangedInOneTransactionAndReturnsItsResult()
    {
        var cancellationToken = TestContext.Current.CancellationToken;
        await using var dbContext = TestCertContextFactory.CreateSqlite();
        var unitOfWork = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IUnitOfWork>();

        // The operation never calls SaveChanges itself. The test expects the unit of work to save
        // the pending Add, commit, and pass back the operation's 42.
        var result = await unitOfWork.ExecuteInTransactionAsync(token =>
        {
            dbContext.Database.CurrentTransaction.ShouldNotBeNull();
            dbContext.Companies.Add(new Company { Name = "Takverk AS" });
            return Task.FromResult(42);
        }, cancellationToken);

        result.ShouldBe(42);
        // The transaction is expected to be closed once the call returns.
        dbContext.Database.CurrentTransaction.ShouldBeNull();
        (await dbContext.Companies.AsNoTracking().SingleAsync(cancellationToken)).Name.ShouldBe("Takverk AS");
    }

    [Fact]
    public async Task UnitOfWork_RollsBackWhatTheOperationSavedWhenItFails()
    {
        var cancellationToken = TestContext.Current.CancellationToken;
        await using var dbContext = TestCertContextFactory.CreateSqlite();
        var unitOfWork = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IUnitOfWork>();

        // Here the operation saves explicitly before throwing. The exception is expected to
        // propagate, and the count of 0 shows that even the saved row was rolled back.
        await Should.ThrowAsync<InvalidOperationException>(() => unitOfWork.ExecuteInTransactionAsync<int>(async token =>
        {
            dbContext.Companies.Add(new Company { Name = "Takverk AS" });
            await dbContext.SaveChangesAsync(token);
            throw new InvalidOperationException("stop");
        }, cancellationToken));

        (await dbContext.Companies.AsNoTracking().CountAsync(cancellationToken)).ShouldBe(0);
    }

    [Fact]
    public async Task UnitOfWork_InsideTheCallersTransaction_SavesWithoutCommitting()
    {
        var cancellationToken = TestContext.Current.CancellationToken;
        await using var dbContext = TestCertContextFactory.CreateSqlite();
        var unitOfWork = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IUnitOfWork>();
        // The caller opens its own transaction before the unit of work runs.
        await using var transaction = await dbContext.Database.BeginTransactionAsync(cancellationToken);

        await unitOfWork.ExecuteInTransactionAsync(token =>
        {
            dbContext.Companies.Add(new Company { Name = "Takverk AS" });
            return Task.FromResult(true);
        }, cancellationToken);
        // The count of 1 shows that the unit of work saved the row. The count of 0 after the
        // caller's rollback shows that it did not commit.
        var insideCount = await dbContext.Companies.AsNoTracking().CountAsync(cancellationToken);
        await transaction.RollbackAsync(cancellationToken);

        insideCount.ShouldBe(1);
        (await dbContext.Companies.AsNoTracking().CountAsync(cancellationToken)).ShouldBe(0);
    }

    // The gate's first step inside the unit of work is the submission's row lock (WITH (UPDLOCK, ROWLOCK)), which only
    // SQL Server runs: on SQLite the gate gets as far as sending it, and the transaction leaves nothing behind.
    [Fact]
    public async Task HandoffGate_OpensTheTransactionAndTakesTheSqlServerRowLockBeforeAnythingElse()
    {
        var cancellationToken = TestContext.Current.CancellationToken;
        await using var dbContext = TestCertContextFactory.CreateSqlite();
        var submission = Submission("S-1", headOfResearchId: null);
        dbContext.ApplicationSubmissions.Add(submission);
        await dbContext.SaveChangesAsync(cancellationToken);
        var gate = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IApplicationApprovalHandoffGate>();
        var created = false;
        // The same submission id is used for the gate call, and for the final check that
        // ProcessedApprovalId is still null.
        var command = new CreateApprovalFromApplicationCommand { ApplicationSubmissionId = submission.Id, OperationId = "op-1" };

        // The callback only sets a flag, so the test can show that it never ran once the lock
        // statement failed.
        var exception = await Should.ThrowAsync<SqliteException>(() => gate.ExecuteCreateOrLinkAsync(command, 1, _ =>
        {
            created = true;
            return Task.FromResult(Result.Success(100));
        }, cancellationToken));

        // SQLite rejects the SQL Server table hint as a syntax error.
        exception.Message.ShouldContain("syntax error");
        created.ShouldBeFalse();
        dbContext.Database.CurrentTransaction.ShouldBeNull();
        (await dbContext.ApplicationWorkflowCommandReceipts.CountAsync(cancellationToken)).ShouldBe(0);
        (await dbContext.ApplicationSubmissions.AsNoTracking().SingleAsync(cancellationToken)).ProcessedApprovalId.ShouldBeNull();
    }
}
