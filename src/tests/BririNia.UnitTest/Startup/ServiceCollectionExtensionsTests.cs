/*
 * Checks the persistence registrations. Every registered service must resolve from a scope, and a
 * missing connection string must throw with a fixed message. With a connection string, the real
 * setup must put CertContext on SQL Server and set Audit.NET's process-wide data provider.
 */
using Audit.Core;
using Audit.EntityFramework.Providers;
using BririNia.Persistence;
using BririNia.Persistence.Model;
using BririNia.UnitTest.TestSupport;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting.Internal;
using Shouldly;

namespace BririNia.UnitTest.Startup;

/// <summary>
/// Runs in the audit trail collection because the third test changes the global
/// Configuration.DataProvider.
/// </summary>
[Collection(AuditTrailCollection.Name)]
public class ServiceCollectionExtensionsTests
{
    [Fact]
    public void AddPersistenceDataAccess_ResolvesEveryRegisteredService()
    {
        var services = new ServiceCollection();
        using var provider = TestServiceProviderFactory.Build(TestCertContextFactory.Create(), services);
        using var scope = provider.CreateScope();

        // CertContext is left out because the test registers it itself. Distinct removes service
        // types registered more than once.
        var registered = services.Select(descriptor => descriptor.ServiceType).Where(type => type != typeof(CertContext)).Distinct().ToList();
        registered.ShouldNotBeEmpty();
        foreach (var serviceType in registered)
        {
            // Resolved from a scope because ValidateScopes refuses scoped services taken from the
            // root provider.
            scope.ServiceProvider.GetRequiredService(serviceType).ShouldBeAssignableTo(serviceType);
        }
    }

    [Fact]
    public void AddBririNiaPersistence_WithoutConnectionString_Throws()
    {
        var configuration = new ConfigurationBuilder().Build();

        var exception = Should.Throw<InvalidOperationException>(
            () => new ServiceCollection().AddBririNiaPersistence(configuration, new HostingEnvironment { EnvironmentName = "Development" }));

        exception.Message.ShouldBe("Missing required configuration 'ConnectionStrings:Certification'.");
    }

    [Fact]
    public void AddBririNiaPersistence_RegistersCertContextOnSqlServerAndTurnsTheAuditTrailOn()
    {
        // The previous global provider is restored in finally, so a failing assertion does not
        // leave auditing on for later tests.
        var previousProvider = Configuration.DataProvider;
        try
        {
            var configuration = new ConfigurationBuilder()
                .AddInMemoryCollection(new Dictionary<string, string?>
                {
                    ["ConnectionStrings:Certification"] = "Server=(local);Database=Certification;Connect Timeout=1"
                })
                .Build();
            var services = new ServiceCollection()
                .AddLogging()
                .AddMemoryCache()
                .AddBririNiaPersistence(configuration, new HostingEnvironment { EnvironmentName = "Production" });

            // ValidateOnBuild makes any registration that cannot be constructed fail here, before
            // any service is resolved.
            using var provider = services.BuildServiceProvider(new ServiceProviderOptions { ValidateOnBuild = true, ValidateScopes = true });
            using var scope = provider.CreateScope();
            var dbContext = scope.ServiceProvider.GetRequiredService<CertContext>();

            // Only the provider and the connection string are checked; the connection is never
            // opened.
            dbContext.Database.IsSqlServer().ShouldBeTrue();
            dbContext.Database.GetConnectionString().ShouldContain("Certification");
            Configuration.DataProvider.ShouldBeOfType<EntityFrameworkDataProvider>();
            dbContext.AuditDisabled.ShouldBeFalse();
        }
        finally
        {
            Configuration.DataProvider = previousProvider;
        }
    }
}
