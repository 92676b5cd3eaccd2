/*
 * Tests IAuthorizationEmployeeLookup, resolved from the test service provider over a seeded
 * context. The first test checks matching by normalized e-mail and how role names are filtered.
 * The failure theory swaps in a context that shares the seeded SQLite connection but has an
 * interceptor that throws on every reader command. It checks that a transient failure is wrapped
 * in AuthorizationDataUnavailableException, while any other failure passes through as the same
 * object. A further theory checks AuthorizationDataUnavailableClassifier.IsTransient on nested
 * exceptions.
 */
using System.Data.Common;
using System.IO;
using System.Net.Sockets;
using BririNia.Application.Authentication;
using BririNia.Domain.Model;
using BririNia.Persistence.Authentication;
using BririNia.Persistence.Model;
using BririNia.UnitTest.TestSupport;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;

namespace BririNia.UnitTest.Authentication;

public class AuthorizationEmployeeLookupTests
{
    private static CancellationToken Ct => TestContext.Current.CancellationToken;

    [Fact]
    public async Task LoadCandidatesByNormalizedEmailAsync_ReturnsTheMatchingEmployeesWithTheirActiveRoleNames()
    {
        var dbContext = TestCertContextFactory.Create();
        // The stored e-mail is mixed case while the lookup below passes lower case, so a match
        // shows the search is not exact-case.
        var hilde = new Employee { Id = 10, FirstName = "Hilde", LastName = "Lund", UserName = "hilde", Email = "Hilde@Sintef.no", HeadOfResearchId = 3 };
        // Only "Admin" is expected for employee 10. The lower-case duplicate, the inactive role,
        // the blank name and the other employee's role all drop out.
        dbContext.AddRange(
            hilde,
            new Employee { Id = 11, FirstName = "Per", LastName = "Berg", UserName = "per", Email = "per@sintef.no" },
            new Role { Name = "r1", RoleName = "Admin", EmployeeId = 10, Active = true },
            new Role { Name = "r2", RoleName = "admin", EmployeeId = 10, Active = true },
            new Role { Name = "r3", RoleName = "Leser", EmployeeId = 10, Active = false },
            new Role { Name = "r4", RoleName = " ", EmployeeId = 10, Active = true },
            new Role { Name = "r5", RoleName = "Saksbehandler", EmployeeId = 11, Active = true });
        await dbContext.SaveChangesAsync(Ct);
        var sut = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IAuthorizationEmployeeLookup>();

        var result = await sut.LoadCandidatesByNormalizedEmailAsync("hilde@sintef.no", Ct);

        var candidate = result.ShouldHaveSingleItem();
        // A with-copy of the candidate compares only the listed properties, because every other
        // property is copied from the candidate itself.
        candidate.ShouldBe(candidate with { Id = 10, UserName = "hilde", Email = "Hilde@Sintef.no", FormerEmployee = false, HeadOfResearchId = 3 });
        candidate.RoleNames.ShouldBe(["Admin"]);
        (await sut.LoadCandidatesByNormalizedEmailAsync("nobody@sintef.no", Ct)).ShouldBeEmpty();
    }

    /// <summary>
    /// true expects the wrapper with this operation text in its message. false expects the original
    /// exception back unchanged.
    /// </summary>
    [Theory]
    [InlineData(true, "loading local employee authorization records")]
    [InlineData(false, null)]
    public async Task LoadCandidatesByNormalizedEmailAsync_DatabaseFails_ClassifiesATransientFailureAsDataUnavailable(bool transient, string? expectedOperation)
    {
        // The seeded context only supplies an open SQLite connection. The failing context built on
        // it fails before any command reaches that connection.
        var seeded = TestCertContextFactory.CreateSqlite();
        Exception failure = transient ? new IOException("connection reset") : new InvalidOperationException("bad query");
        var options = new DbContextOptionsBuilder<CertContext>()
            .UseSqlite(seeded.Database.GetDbConnection())
            .AddInterceptors(new FailingCommandInterceptor(failure))
            .Options;
        var sut = TestServiceProviderFactory.Create(new CertContext(options)).GetRequiredService<IAuthorizationEmployeeLookup>();

        // Any exception type is accepted here so that both cases can check the exact type
        // afterwards.
        var exception = await Should.ThrowAsync<Exception>(() => sut.LoadCandidatesByNormalizedEmailAsync("hilde@sintef.no", Ct));

        if (expectedOperation is null)
        {
            exception.ShouldBeSameAs(failure);
            return;
        }

        exception.ShouldBeOfType<AuthorizationDataUnavailableException>().Message.ShouldBe($"Authorization data is temporarily unavailable while {expectedOperation}.");
        exception.InnerException.ShouldBeSameAs(failure);
    }

    [Theory]
    [MemberData(nameof(Failures))]
    public void IsTransient_NetworkFailuresAtAnyDepthAreTransient(Exception exception, bool expected)
    {
        AuthorizationDataUnavailableClassifier.IsTransient(exception).ShouldBe(expected);
    }

    /// <summary>
    /// The cases count an IOException as transient even when it sits two wrappers deep. They count
    /// InvalidOperationException and a TimeoutException with a non-network inner exception as not
    /// transient.
    /// </summary>
    public static TheoryData<Exception, bool> Failures() => new()
    {
        { new IOException("reset"), true },
        { new SocketException(10054), true },
        { new InvalidOperationException("wrapped", new DbUpdateException("save", new IOException("reset"))), true },
        { new InvalidOperationException("bad query"), false },
        { new TimeoutException("slow", new ArgumentException("x")), false }
    };

    private sealed class FailingCommandInterceptor(Exception failure) : DbCommandInterceptor
    {
        /// <summary>
        /// Throwing here, before the reader runs, makes every query through that context fail with
        /// the given exception.
        /// </summary>
        public override ValueTask<InterceptionResult<DbDataReader>> ReaderExecutingAsync(
            DbCommand command, CommandEventData eventData, InterceptionResult<DbDataReader> result, CancellationToken cancellationToken = default) =>
            throw failure;
    }
}
