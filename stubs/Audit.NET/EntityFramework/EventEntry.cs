// Stands in for Audit.NET (Audit.EntityFramework event entries), which NuGet does not serve here.
namespace Audit.EntityFramework;

/// <summary>One inserted, updated or deleted entity of a save, as the data provider receives it.</summary>
public sealed class EventEntry
{
    public const string Insert = "Insert";
    public const string Update = "Update";
    public const string Delete = "Delete";

    public required Type EntityType { get; init; }

    /// <summary>The table of the entity (on a non-relational provider: the context's DbSet name of its hierarchy root).</summary>
    public required string Table { get; init; }

    /// <summary><see cref="Insert"/>, <see cref="Update"/> or <see cref="Delete"/>.</summary>
    public required string Action { get; init; }

    /// <summary>The key values in key order; an insert's are read after the save, so generated keys are real.</summary>
    public required IReadOnlyList<object?> PrimaryKey { get; init; }

    /// <summary>Every property value by property name (the values before the delete for a delete).</summary>
    public required IReadOnlyDictionary<string, object?> PropertyValues { get; init; }

    /// <summary>
    /// The tracked properties: all of them for an insert (old value null) and a delete (new value null),
    /// the modified ones for an update.
    /// </summary>
    public required IReadOnlyList<EventEntryChange> Changes { get; init; }
}

public sealed record EventEntryChange(string PropertyName, object? OldValue, object? NewValue);
