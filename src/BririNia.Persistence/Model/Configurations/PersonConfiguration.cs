using BririNia.Domain.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BririNia.Persistence.Model.Configurations;

public class PersonConfiguration : IEntityTypeConfiguration<Person>
{
    public void Configure(EntityTypeBuilder<Person> builder)
    {
        // The e-mail as its readers compare it: trimmed and lower-cased.
        builder.Property(x => x.NormalizedEmail).HasComputedColumnSql("LOWER(TRIM([Email]))", stored: true);
    }
}
