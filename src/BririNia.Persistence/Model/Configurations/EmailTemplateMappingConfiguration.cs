/*
 * Configures the email template mapping table with required, length-capped string columns, a
 * CreatedAt filled in by the database, and a unique Key.
 */
using BririNia.Persistence.Model.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BririNia.Persistence.Model.Configurations;

public class EmailTemplateMappingConfiguration : IEntityTypeConfiguration<EmailTemplateMapping>
{
    public void Configure(EntityTypeBuilder<EmailTemplateMapping> builder)
    {
        builder.Property(x => x.Key).IsRequired().HasMaxLength(100);
        builder.Property(x => x.DisplayName).IsRequired().HasMaxLength(250);
        builder.Property(x => x.SendgridTemplateId).IsRequired().HasMaxLength(100);
        builder.Property(x => x.SendgridVersionId).IsRequired().HasMaxLength(100);
        builder.Property(x => x.Subject).IsRequired().HasMaxLength(500);
        // SQL Server fills this with the current UTC time when EF leaves the column out of the
        // insert, which it does while the property still holds its CLR default.
        builder.Property(x => x.CreatedAt).HasDefaultValueSql("SYSUTCDATETIME()");

        // Saving a second row with an existing Key fails in the database.
        builder.HasIndex(x => x.Key).IsUnique();
    }
}
