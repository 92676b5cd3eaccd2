using BririNia.Persistence.Model;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace BririNia.UnitTest.TestSupport;

public static class TestCertContextFactory
{
    // A CertContext on its own fresh EF Core InMemory database.
    public static CertContext Create()
    {
        var options = new DbContextOptionsBuilder<CertContext>()
            .UseInMemoryDatabase(Guid.NewGuid().ToString())
            .ConfigureWarnings(warnings => warnings.Ignore(InMemoryEventId.TransactionIgnoredWarning))
            .Options;

        return new CertContext(options);
    }

    // A CertContext on SQLite in memory, for jobs that need a relational engine; the connection stays open with the context.
    public static CertContext CreateSqlite(params IInterceptor[] interceptors) => CreateSqlite(null, interceptors);

    // The same, with the SQLite options given (an execution strategy, say).
    public static CertContext CreateSqlite(Action<SqliteDbContextOptionsBuilder>? sqliteOptions, params IInterceptor[] interceptors)
    {
        var connection = new SqliteConnection("DataSource=:memory:");
        connection.Open();

        var options = new DbContextOptionsBuilder<CertContext>()
            .UseSqlite(connection, sqliteOptions)
            .AddInterceptors(interceptors)
            .Options;

        var dbContext = new CertContext(options);
        dbContext.Database.EnsureCreated();
        return dbContext;
    }
}
