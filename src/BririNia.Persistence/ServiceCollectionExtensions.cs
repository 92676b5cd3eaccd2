/*
 * Registers the certification database context on SQL Server, its health check and the data-access
 * services, all from the one "Certification" connection string. The connection string is read and
 * checked before anything is registered. A missing value therefore stops startup with an error
 * naming the configuration key instead of failing at the first query.
 */
using BririNia.Persistence.Auditing;
using BririNia.Persistence.Model;
using BririNia.Persistence.Reliability;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.Hosting;

namespace BririNia.Persistence;

public static class ServiceCollectionExtensions
{
    private const string CertificationConnectionStringName = "Certification";
    private const string CertificationConnectionStringKey = $"ConnectionStrings:{CertificationConnectionStringName}";

    public static IServiceCollection AddBririNiaPersistence(
        this IServiceCollection services,
        IConfiguration configuration,
        IHostEnvironment environment)
    {
        var connectionString = GetRequiredCertificationConnectionString(configuration);

        services.AddAuditNetConfiguration(configuration);

        services.AddDbContext<CertContext>(options =>
            {
                options.UseSqlServer(
                    connectionString,
                    sqlServerOptions =>
                    {
                        // Commands may run up to 300 seconds. Failures that EF Core's SQL Server
                        // strategy treats as transient are retried at most 3 times, waiting no
                        // more than 5 seconds between tries. Passing null adds no extra error
                        // numbers.
                        sqlServerOptions.CommandTimeout(300);
                        sqlServerOptions.EnableRetryOnFailure(
                            maxRetryCount: 3,
                            maxRetryDelay: TimeSpan.FromSeconds(5),
                            errorNumbersToAdd: null);
                        // Queries that include collections run as one SQL statement per collection
                        // rather than a single joined statement.
                        sqlServerOptions.UseQuerySplittingBehavior(QuerySplittingBehavior.SplitQuery);
                    })
                    .EnableDetailedErrors(environment.IsDevelopment())
                    .ConfigureWarnings(warnings =>
                    {
                        // EF Core turns savepoints off when MARS is enabled, and that warning is
                        // silenced. The two warnings for unordered First and row-limiting queries
                        // are logged.
                        warnings.Ignore(SqlServerEventId.SavepointsDisabledBecauseOfMARS);
                        warnings.Log(CoreEventId.FirstWithoutOrderByAndFilterWarning);
                        warnings.Log(CoreEventId.RowLimitingOperationWithoutOrderByWarning);
                    });
            },
            contextLifetime: ServiceLifetime.Scoped,
            optionsLifetime: ServiceLifetime.Scoped);

        services.AddPersistenceDataAccess();

        return services;
    }

    public static IHealthChecksBuilder AddBririNiaPersistenceHealthChecks(
        this IHealthChecksBuilder builder,
        IConfiguration configuration)
    {
        var connectionString = GetRequiredCertificationConnectionString(configuration);

        // Runs "SELECT 1;" against the same database with a 90-second limit. The "ready" tag lets
        // a readiness endpoint select this check.
        builder.AddSqlServer(
            connectionString: connectionString,
            healthQuery: "SELECT 1;",
            name: "Certification db",
            tags: ["ready"],
            timeout: TimeSpan.FromSeconds(90));

        return builder;
    }

    public static IServiceCollection AddPersistenceDataAccess(this IServiceCollection services)
    {
        return services.AddPersistenceDataAccessRegistrations();
    }

    private static string GetRequiredCertificationConnectionString(IConfiguration configuration)
    {
        var connectionString = configuration.GetConnectionString(CertificationConnectionStringName);
        // Whitespace-only values count as missing, just like an absent key.
        if (string.IsNullOrWhiteSpace(connectionString))
        {
            throw new InvalidOperationException($"Missing required configuration '{CertificationConnectionStringKey}'.");
        }

        return connectionString;
    }
}
