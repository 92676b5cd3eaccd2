using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace BririNia.Persistence.Utility;

public class CertContextFactory : IDesignTimeDbContextFactory<CertContext>
{
    public CertContext CreateDbContext(string[] args)
    {
        var resolvedOptions = DesignTimeCertContextOptions.Resolve(args);
        var builder = new DbContextOptionsBuilder<CertContext>();

        builder.UseSqlServer(
            resolvedOptions.ConnectionString,
            sqlServerOptions =>
            {
                sqlServerOptions.MigrationsAssembly("BririNia.Persistence");
                sqlServerOptions.CommandTimeout(300);
            });

        return new CertContext(builder.Options);
    }
}
