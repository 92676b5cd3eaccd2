/*
 * Maps RevisionChecklistTask for Entity Framework Core: it caps the description, owner, assignee,
 * note and approver columns, with only Description required, and requires a parent section. Tasks
 * sit under sections and sections under checklists, so deleting a checklist cascades down to its
 * tasks.
 */
using BririNia.Domain.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BririNia.Persistence.Model.Configurations;

public class RevisionChecklistTaskConfiguration : IEntityTypeConfiguration<RevisionChecklistTask>
{
    public void Configure(EntityTypeBuilder<RevisionChecklistTask> builder)
    {
        builder.Property(x => x.Description)
            .IsRequired()
            .HasMaxLength(500);

        builder.Property(x => x.ExternalDescription)
            .HasMaxLength(500);

        builder.Property(x => x.Owner)
            .HasMaxLength(200);

        builder.Property(x => x.OwnerEmail)
            .HasMaxLength(200);

        builder.Property(x => x.AssignedTo)
            .HasMaxLength(200);

        builder.Property(x => x.InternalNote)
            .HasMaxLength(1000);

        builder.Property(x => x.ProjectLeaderNote)
            .HasMaxLength(1000);

        builder.Property(x => x.CustomerNote)
            .HasMaxLength(1000);

        builder.Property(x => x.ProjectLeaderApprovedBy)
            .HasMaxLength(200);

        builder.Property(x => x.QualityAssurerApprovedBy)
            .HasMaxLength(200);

        builder.HasOne(x => x.Section)
            .WithMany()
            .HasForeignKey(x => x.SectionId)
            .OnDelete(DeleteBehavior.Cascade)
            .IsRequired();

        // This index is not unique, so duplicate Order values within one section are accepted; it
        // speeds reading a section's tasks in order.
        builder.HasIndex(x => new { x.SectionId, x.Order });
    }
}
