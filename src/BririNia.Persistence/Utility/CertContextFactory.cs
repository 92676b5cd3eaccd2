/*
 * Builds the context for EF Core design-time tools. Connection settings come from
 * DesignTimeCertContextOptions, migrations live in BririNia.Persistence, and
 * CertContextMigrationsSqlGenerator replaces the default migration SQL generator.
 */
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.EntityFrameworkCore.Migrations;

namespace BririNia.Persistence.Utility;

public class CertContextFactory : IDesignTimeDbContextFactory<CertContext>
{
    public CertContext CreateDbContext(string[] args)
    {
        // args are the tool's extra arguments and may only be --environment or --connection-string
        // pairs.
        var resolvedOptions = DesignTimeCertContextOptions.Resolve(args);
        var builder = new DbContextOptionsBuilder<CertContext>();

        builder.UseSqlServer(
            resolvedOptions.ConnectionString,
            sqlServerOptions =>
            {
                sqlServerOptions.MigrationsAssembly("BririNia.Persistence");
                sqlServerOptions.CommandTimeout(300);
            });
        builder.ReplaceService<IMigrationsSqlGenerator, CertContextMigrationsSqlGenerator>();

        return new CertContext(builder.Options);
    }
}
