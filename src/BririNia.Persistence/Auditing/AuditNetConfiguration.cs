/*
 * Sets up Audit.NET so that Entity Framework changes are stored as AuditEvent rows.
 * AddAuditNetConfiguration binds AuditEventOptions for injection and reads the same section once
 * to build the tracked entity types with their audit table names and field lists. It then assigns
 * the process-wide Configuration.DataProvider, so a second call replaces the first. For each
 * entry, the provider chooses which properties to keep and builds the row: key text from
 * BuildPrimaryKey, old and new values as JSON from SerializeValues and FormatValue, the process
 * user, and the current UTC time.
 */
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Unicode;
using Audit.Core;
using Audit.EntityFramework;
using Audit.EntityFramework.Providers;
using BririNia.Domain.Model;
using BririNia.Persistence.Model.Entities;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace BririNia.Persistence.Auditing;

public static class AuditNetConfiguration
{
    public const string SectionName = "AuditEventOptions";

    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        DictionaryKeyPolicy = JsonNamingPolicy.CamelCase,
        Encoder = JavaScriptEncoder.Create(UnicodeRanges.All)
    };

    public static IServiceCollection AddAuditNetConfiguration(this IServiceCollection services, IConfiguration configuration)
    {
        var section = configuration.GetSection(SectionName);
        services.Configure<AuditEventOptions>(section);

        // A missing section reads as null and falls back to default options.
        var options = section.Get<AuditEventOptions>() ?? new AuditEventOptions();

        // The audit readers filter person approvals on "PersonApprovals", product approvals on "Approvals"
        // and certified persons on "People"; other entities keep their table name.
        TrackedEntityType[] trackedEntityTypes =
        [
            new(typeof(ProductApproval), "Approvals", options.ProductApproval.FieldsToTrack),
            new(typeof(PersonApproval), "PersonApprovals", options.PersonApproval.FieldsToTrack),
            new(typeof(CertifiedPerson), "People", options.CertifiedPerson.FieldsToTrack)
        ];

        // Takes the first entry whose type is the entity's type or a base of it, so derived types
        // count as tracked. If several entries match, list order decides.
        TrackedEntityType? FindTracked(Type entityType) =>
            trackedEntityTypes.FirstOrDefault(tracked => tracked.EntityType.IsAssignableFrom(entityType));

        // byte[] properties are never recorded. A tracked type records only its configured fields,
        // and any other entity records every property. Inserts get null OldValues and deletes get
        // null NewValues; an update fills both from the same changes, for example {"status":"1"}
        // and {"status":"2"}.
        Configuration.DataProvider = new EntityFrameworkDataProvider
        {
            AuditEntityType = typeof(AuditEvent),
            TrackProperty = (entityType, property) =>
                property.ClrType != typeof(byte[]) &&
                (FindTracked(entityType)?.Tracks(property.Name) ?? true),
            CreateAuditEntity = entry => new AuditEvent
            {
                TableName = FindTracked(entry.EntityType)?.TableName ?? entry.Table,
                PrimaryKey = BuildPrimaryKey(entry),
                Action = entry.Action,
                OldValues = entry.Action == EventEntry.Insert
                    ? null
                    : SerializeValues(entry.Changes.Select(change => (change.PropertyName, change.OldValue))),
                NewValues = entry.Action == EventEntry.Delete
                    ? null
                    : SerializeValues(entry.Changes.Select(change => (change.PropertyName, change.NewValue))),
                ChangedBy = GetChangedBy(),
                CreatedDate = TimeProvider.System.GetUtcNow().UtcDateTime
            }
        };

        return services;
    }

    // The recent-activity dashboard finds an approval's documents by a key that starts with the approval id.
    private static string? BuildPrimaryKey(EventEntry entry)
    {
        // A document entry that has an ApprovalId value gets that id placed before its own key.
        // For example, key 7 with ApprovalId 42 is written as "42,7". Other entries keep their own
        // key values.
        var keyValues = entry.EntityType.IsAssignableTo(typeof(ApprovalDocument)) &&
                        entry.PropertyValues.GetValueOrDefault(nameof(ApprovalDocument.ApprovalId)) is { } approvalId
            ? entry.PrimaryKey.Prepend(approvalId)
            : entry.PrimaryKey;

        // An entry without key values gets null, not an empty string.
        return keyValues.Any()
            ? string.Join(",", keyValues.Select(FormatValue))
            : null;
    }

    // Values are written as JSON strings: the readers match "approvalId":"<id>" with LIKE and parse ids from strings.
    private static string? SerializeValues(IEnumerable<(string PropertyName, object? Value)> values)
    {
        // A property name repeated among the changes would make ToDictionary throw. When there are
        // no changes at all, the result is null instead of "{}".
        var formatted = values.ToDictionary(value => value.PropertyName, value => FormatValue(value.Value));

        return formatted.Count == 0
            ? null
            : JsonSerializer.Serialize(formatted, JsonOptions);
    }

    private static string? FormatValue(object? value)
    {
        // Each value becomes a culture-invariant string. true gives "true", an enum gives its
        // number (a member with value 2 gives "2"), date and time types use the round-trip "O"
        // format, and 1234.5 gives "1234.5" in any culture. Enums and dates are matched before
        // IFormattable, which they also implement.
        return value switch
        {
            null => null,
            bool flag => flag ? "true" : "false",
            Enum enumValue => enumValue.ToString("D"),
            DateTime or DateTimeOffset or DateOnly or TimeOnly => ((IFormattable)value).ToString("O", CultureInfo.InvariantCulture),
            IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
            _ => value.ToString()
        };
    }

    // Nothing in the persistence layer knows the signed-in user, so the row names the process user.
    private static string GetChangedBy()
    {
        var userName = Environment.UserName;
        return string.IsNullOrWhiteSpace(userName) ? "system" : userName;
    }

    private sealed record TrackedEntityType(Type EntityType, string TableName, string[] FieldsToTrack)
    {
        // No fields configured: every field is recorded, as for the other entities.
        public bool Tracks(string propertyName)
        {
            // Field names match without regard to case, so a configured "validto" tracks ValidTo.
            return FieldsToTrack.Length == 0 ||
                   FieldsToTrack.Contains(propertyName, StringComparer.OrdinalIgnoreCase);
        }
    }
}
