/*
 * Configures how Entity Framework Core stores number claims, keyed by the number itself so the
 * table holds at most one row per number.
 */
using BririNia.Persistence.Model.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BririNia.Persistence.Model.Configurations;

public class PersonApprovalNumberClaimConfiguration : IEntityTypeConfiguration<PersonApprovalNumberClaim>
{
    public void Configure(EntityTypeBuilder<PersonApprovalNumberClaim> builder)
    {
        builder.HasKey(x => x.Number);

        builder.Property(x => x.Number)
            .HasMaxLength(PersonApprovalNumberClaim.MaxNumberLength);

        builder.Property(x => x.Origin)
            .IsRequired()
            .HasMaxLength(30);

        // The index is not unique, so one approval can hold several claims while lookups by
        // approval stay indexed.
        builder.HasIndex(x => x.PersonApprovalId);
    }
}
