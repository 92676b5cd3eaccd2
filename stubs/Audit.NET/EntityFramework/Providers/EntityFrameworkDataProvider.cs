// Stands in for Audit.NET (Audit.EntityFramework.Providers.EntityFrameworkDataProvider), which NuGet does not serve here.
using Audit.Core;
using Microsoft.EntityFrameworkCore.Metadata;

namespace Audit.EntityFramework.Providers;

/// <summary>Writes audit rows as entities of the audited context itself.</summary>
public sealed class EntityFrameworkDataProvider : AuditDataProvider
{
    /// <summary>The type of the audit rows; entities of this type are never audited.</summary>
    public required Type AuditEntityType { get; init; }

    /// <summary>Builds the audit row of one entry, which is added to the same context; null records nothing.</summary>
    public required Func<EventEntry, object?> CreateAuditEntity { get; init; }

    /// <summary>Whether a property of an entity type is recorded; every property when not set.</summary>
    public Func<Type, IProperty, bool> TrackProperty { get; init; } = (_, _) => true;
}
