// Stands in for Audit.NET (Audit.EntityFramework.AuditDbContext), which NuGet does not serve here.
using System.Collections.Concurrent;
using System.Reflection;
using Audit.Core;
using Audit.EntityFramework.Providers;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata;

namespace Audit.EntityFramework;

/// <summary>
/// A context whose saves are audited while <see cref="Configuration.DataProvider"/> is an
/// <see cref="EntityFrameworkDataProvider"/> and <see cref="AuditDisabled"/> is false: the changes are
/// collected before the save, and after it the provider's audit rows are added and saved in a second,
/// unaudited save (inside the caller's transaction when there is one).
/// </summary>
public abstract class AuditDbContext : DbContext
{
    private static readonly ConcurrentDictionary<(Type Context, Type Entity), string?> DbSetNames = new();

    protected AuditDbContext(DbContextOptions options)
        : base(options)
    {
    }

    public bool AuditDisabled { get; set; }

    public override int SaveChanges()
    {
        return SaveChanges(acceptAllChangesOnSuccess: true);
    }

    public override int SaveChanges(bool acceptAllChangesOnSuccess)
    {
        var provider = GetActiveProvider();
        if (provider is null)
            return base.SaveChanges(acceptAllChangesOnSuccess);

        var pending = CollectPendingEntries(provider);
        var result = base.SaveChanges(acceptAllChangesOnSuccess);

        if (AddAuditEntities(provider, pending, acceptAllChangesOnSuccess))
            base.SaveChanges(acceptAllChangesOnSuccess: true);

        return result;
    }

    public override Task<int> SaveChangesAsync(CancellationToken cancellationToken = default)
    {
        return SaveChangesAsync(acceptAllChangesOnSuccess: true, cancellationToken);
    }

    public override async Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = default)
    {
        var provider = GetActiveProvider();
        if (provider is null)
            return await base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);

        var pending = CollectPendingEntries(provider);
        var result = await base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);

        if (AddAuditEntities(provider, pending, acceptAllChangesOnSuccess))
            await base.SaveChangesAsync(acceptAllChangesOnSuccess: true, cancellationToken);

        return result;
    }

    private EntityFrameworkDataProvider? GetActiveProvider()
    {
        // Only an EntityFrameworkDataProvider turns auditing on in this stub; Audit.NET also
        // builds audit events for other data providers and hands the events to them.
        if (AuditDisabled || Configuration.DataProvider is not EntityFrameworkDataProvider provider)
            return null;

        var attribute = GetType().GetCustomAttribute<AuditDbContextAttribute>();
        // In this stub OptIn mode switches auditing off for the whole context, unlike Audit.NET,
        // where OptIn still audits the entities that are marked for inclusion.
        return attribute?.Mode == AuditOptionMode.OptIn ? null : provider;
    }

    // Updates and deletes are read before the save; inserts after it, so that their generated keys are known.
    private List<Func<EventEntry>> CollectPendingEntries(EntityFrameworkDataProvider provider)
    {
        if (ChangeTracker.AutoDetectChangesEnabled)
            ChangeTracker.DetectChanges();

        var pending = new List<Func<EventEntry>>();
        foreach (var entry in ChangeTracker.Entries().ToList())
        {
            if (provider.AuditEntityType.IsInstanceOfType(entry.Entity))
                continue;

            switch (entry.State)
            {
                case EntityState.Added:
                    pending.Add(() => CreateEventEntry(provider, entry, EventEntry.Insert));
                    break;
                case EntityState.Modified:
                    var update = CreateEventEntry(provider, entry, EventEntry.Update);
                    if (update.Changes.Count > 0)
                        pending.Add(() => update);
                    break;
                case EntityState.Deleted:
                    var delete = CreateEventEntry(provider, entry, EventEntry.Delete);
                    pending.Add(() => delete);
                    break;
            }
        }

        return pending;
    }

    private bool AddAuditEntities(
        EntityFrameworkDataProvider provider,
        List<Func<EventEntry>> pending,
        bool acceptAllChangesOnSuccess)
    {
        if (pending.Count == 0)
            return false;

        // The audit rows are saved on their own; changes left pending would be saved again with them.
        if (!acceptAllChangesOnSuccess)
            ChangeTracker.AcceptAllChanges();

        var added = false;
        foreach (var createEventEntry in pending)
        {
            var auditEntity = provider.CreateAuditEntity(createEventEntry());
            if (auditEntity is null)
                continue;

            Add(auditEntity);
            added = true;
        }

        return added;
    }

    private EventEntry CreateEventEntry(EntityFrameworkDataProvider provider, EntityEntry entry, string action)
    {
        var entityType = entry.Metadata;
        var properties = entry.Properties.ToList();

        var changes = properties
            .Where(property => provider.TrackProperty(entityType.ClrType, property.Metadata))
            .Where(property => action != EventEntry.Update || property.IsModified)
            .Select(property => new EventEntryChange(
                property.Metadata.Name,
                action == EventEntry.Insert ? null : property.OriginalValue,
                action == EventEntry.Delete ? null : property.CurrentValue))
            .ToList();

        return new EventEntry
        {
            EntityType = entityType.ClrType,
            Table = GetTableName(entityType),
            Action = action,
            PrimaryKey = entityType.FindPrimaryKey()?.Properties
                .Select(key => entry.Property(key).CurrentValue)
                .ToList() ?? [],
            PropertyValues = properties.ToDictionary(
                property => property.Metadata.Name,
                property => action == EventEntry.Delete ? property.OriginalValue : property.CurrentValue),
            Changes = changes
        };
    }

    private string GetTableName(IEntityType entityType)
    {
        if (Database.IsRelational())
            return entityType.GetTableName() ?? entityType.ShortName();

        // Without a relational provider there are no table names: use the DbSet name, as the relational convention does.
        var rootType = entityType.GetRootType();
        var dbSetName = DbSetNames.GetOrAdd(
            (GetType(), rootType.ClrType),
            key => key.Context.GetProperties()
                .FirstOrDefault(property => property.PropertyType == typeof(DbSet<>).MakeGenericType(key.Entity))
                ?.Name);

        return dbSetName ?? rootType.ShortName();
    }
}
