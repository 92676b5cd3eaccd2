/*
 * Adds extensions that give DateTime and nullable DateTime properties a converter marking values
 * read back as UTC.
 */
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace BririNia.Persistence.Model.Configurations;

internal static class UtcDateTimeConversion {
    /// <summary>
    /// Writes pass through unchanged and reads only relabel the kind, so a local time stored keeps
    /// its clock value.
    /// </summary>
    private static readonly ValueConverter<DateTime, DateTime> Utc = new(
        value => value,
        value => DateTime.SpecifyKind(value, DateTimeKind.Utc));

    public static PropertyBuilder<DateTime> IsUtcInstant(this PropertyBuilder<DateTime> property) => property.HasConversion(Utc);

    public static PropertyBuilder<DateTime?> IsUtcInstant(this PropertyBuilder<DateTime?> property) => property.HasConversion(Utc);
}
