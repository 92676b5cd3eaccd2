using Audit.Core;
using BririNia.Persistence.Auditing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace BririNia.UnitTest.TestSupport;

// Audit.NET's data provider is process-wide: tests that switch the audit trail on run in this collection, one at a time.
[CollectionDefinition(Name, DisableParallelization = true)]
public sealed class AuditTrailCollection
{
    public const string Name = "Audit trail";
}

// Turns the audit trail on as AddAuditNetConfiguration does, and off again when disposed.
public sealed class AuditTrail : IDisposable
{
    private readonly AuditDataProvider? _previous = Configuration.DataProvider;

    public AuditTrail(IDictionary<string, string?>? settings = null)
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(settings ?? new Dictionary<string, string?>()).Build();
        new ServiceCollection().AddAuditNetConfiguration(configuration);
    }

    public void Dispose() => Configuration.DataProvider = _previous;
}
