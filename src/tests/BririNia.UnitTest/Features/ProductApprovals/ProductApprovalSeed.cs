/*
 * Test helpers build product-approval data on a CertContext. Approvals and employees are added to
 * the context but never saved here, so a caller can seed several, adjust them and save once.
 * Approvals share their type, status and frequency rows through the context's Local cache, so
 * repeated calls within one context reuse those rows instead of adding duplicates. Services
 * resolves from a new scope whose TimeProvider is fixed, so date-based rules see a known "now".
 */
using System.Globalization;
using BririNia.Domain.Model;
using BririNia.Domain.Utility;
using BririNia.Persistence.Model;
using BririNia.UnitTest.TestSupport;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace BririNia.UnitTest.Features.ProductApprovals;

internal static class ProductApprovalSeed
{
    // SQLite in memory with SQL Server's ISNUMERIC, which the number service's T-SQL calls, as a function of the connection.
    public static CertContext CreateSqliteWithIsNumeric()
    {
        // The function is registered on the context's own connection, so it exists only for
        // queries run through this context.
        var dbContext = TestCertContextFactory.CreateSqlite();
        ((SqliteConnection)dbContext.Database.GetDbConnection()).CreateFunction(
            "ISNUMERIC",
            (string? value) => decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out _) ? 1 : 0);
        return dbContext;
    }

    // A product approval (not saved) of the given type, valid (status 1), sharing the context's type, status and frequency rows.
    public static ProductApproval Approval(CertContext dbContext, ApprovalTypeId typeId, string number, Action<ProductApproval>? configure = null)
    {
        // Local searches only entities the context already tracks. The first call for a type adds
        // it, and later calls with the same id reuse it. The code is the enum name in upper case,
        // so ApprovalTypeId.Enk becomes "ENK".
        var type = dbContext.ApprovalTypes.Local.FirstOrDefault(t => t.Id == typeId)
            ?? dbContext.ApprovalTypes.Add(new ApprovalType { Id = typeId, Code = typeId.ToString().ToUpperInvariant(), Name = typeId.ToString() }).Entity;
        // Status 1 is the one every approval gets here. A caller who wants another status replaces
        // it in configure.
        var status = dbContext.ApprovalStatus.Local.FirstOrDefault(s => s.Id == 1)
            ?? dbContext.ApprovalStatus.Add(new ApprovalStatus { Id = 1, Name = "Gyldig" }).Entity;
        // With no predicate, any tracked frequency is reused, whichever call added it. The same
        // row serves as both inspection and control frequency.
        var frequency = dbContext.FollowUpFrequencies.Local.FirstOrDefault()
            ?? dbContext.FollowUpFrequencies.Add(new FollowUpFrequency { Name = "Årlig", Frequency = 1, Interval = 12 }).Entity;
        var approval = new ProductApproval
        {
            Number = number,
            Name = $"Produkt {number}",
            ApprovalType = type,
            ApprovalStatus = status,
            InspectionFrequency = frequency,
            ControlFrequency = frequency
        };
        // configure runs before Add, so any navigation it sets, such as a different status, is
        // part of what gets tracked.
        configure?.Invoke(approval);
        dbContext.ProductApprovals.Add(approval);
        return approval;
    }

    // The services over the context with a clock that reads the given time.
    public static IServiceProvider Services(CertContext dbContext, DateTime utcNow) =>
        TestServiceProviderFactory.Build(dbContext, new ServiceCollection().AddSingleton<TimeProvider>(new FixedTimeProvider(utcNow)))
            .CreateScope().ServiceProvider;

    public static Employee Employee(CertContext dbContext, string firstName, string lastName, Action<Employee>? configure = null)
    {
        // UserName is the lower-cased first name, so two employees with the same first name get
        // the same user name.
        var employee = new Employee { FirstName = firstName, LastName = lastName, UserName = firstName.ToLowerInvariant() };
        configure?.Invoke(employee);
        dbContext.Employees.Add(employee);
        return employee;
    }

    /// <summary>
    /// The time is used with a zero offset. A DateTime of Kind Local makes the DateTimeOffset
    /// constructor throw unless the machine's own offset is zero, so callers pass UTC or
    /// unspecified times.
    /// </summary>
    private sealed class FixedTimeProvider(DateTime utcNow) : TimeProvider
    {
        public override DateTimeOffset GetUtcNow() => new(utcNow, TimeSpan.Zero);
    }
}
