/*
 * Maps RevisionChecklistSection for Entity Framework Core: a required title, optional internal and
 * external texts with length caps, and a required parent checklist. Deleting that checklist
 * removes its sections in the same step.
 */
using BririNia.Domain.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BririNia.Persistence.Model.Configurations;

public class RevisionChecklistSectionConfiguration : IEntityTypeConfiguration<RevisionChecklistSection>
{
    public void Configure(EntityTypeBuilder<RevisionChecklistSection> builder)
    {
        builder.Property(x => x.Title)
            .IsRequired()
            .HasMaxLength(250);

        builder.Property(x => x.Description)
            .HasMaxLength(1000);

        builder.Property(x => x.ExternalTitle)
            .HasMaxLength(250);

        builder.Property(x => x.ExternalDescription)
            .HasMaxLength(1000);

        builder.HasOne(x => x.RevisionChecklist)
            .WithMany()
            .HasForeignKey(x => x.RevisionChecklistId)
            .OnDelete(DeleteBehavior.Cascade)
            .IsRequired();

        // This index is not unique, so one checklist may hold two sections with the same
        // SectionNumber; it serves lookups by checklist ordered by number.
        builder.HasIndex(x => new { x.RevisionChecklistId, x.SectionNumber });
    }
}
