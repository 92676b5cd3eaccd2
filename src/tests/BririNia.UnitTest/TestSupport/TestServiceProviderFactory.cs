using BririNia.Persistence;
using BririNia.Persistence.Model;
using Microsoft.Extensions.DependencyInjection;

namespace BririNia.UnitTest.TestSupport;

public static class TestServiceProviderFactory
{
    // The services of AddPersistenceDataAccess() over the given CertContext, resolved from a scope as the host does.
    public static IServiceProvider Create(CertContext dbContext) => Build(dbContext).CreateScope().ServiceProvider;

    public static ServiceProvider Build(CertContext dbContext, IServiceCollection? services = null)
    {
        services ??= new ServiceCollection();
        services.AddScoped(_ => dbContext);
        services.AddPersistenceDataAccess();

        // The host brings logging and a memory cache; they stay out of `services`, which keeps only the registrations under test.
        IServiceCollection hosted = new ServiceCollection();
        foreach (var descriptor in services)
        {
            hosted.Add(descriptor);
        }

        hosted.AddLogging();
        hosted.AddMemoryCache();
        return hosted.BuildServiceProvider(new ServiceProviderOptions { ValidateOnBuild = true, ValidateScopes = true });
    }
}
