/*
 * Maps additional email recipients for Entity Framework Core: the email is required and capped at
 * 100 characters, and the database supplies true for IsActive when an insert leaves it out.
 */
using BririNia.Persistence.Model.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BririNia.Persistence.Model.Configurations;

public class AdditionalEmailRecipientConfiguration : IEntityTypeConfiguration<AdditionalEmailRecipient>
{
    public void Configure(EntityTypeBuilder<AdditionalEmailRecipient> builder)
    {
        builder.Property(x => x.Email)
            .IsRequired()
            .HasMaxLength(100);

        builder.Property(i => i.IsActive)
            .HasDefaultValue(true);
    }
}
