/*
 * Maps RevisionChecklist for Entity Framework Core: it caps four text column lengths and requires
 * a link to an approval. Each approval may hold any number of inactive checklists but at most one
 * whose IsActive is 1.
 */
using BririNia.Domain.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BririNia.Persistence.Model.Configurations;

public class RevisionChecklistConfiguration : IEntityTypeConfiguration<RevisionChecklist>
{
    public void Configure(EntityTypeBuilder<RevisionChecklist> builder)
    {
        builder.Property(x => x.Title)
            .HasMaxLength(250);

        builder.Property(x => x.CreatedBy)
            .HasMaxLength(100);

        builder.Property(x => x.InternalNote)
            .HasMaxLength(2000);

        builder.Property(x => x.CompletedBy)
            .HasMaxLength(200);

        // NoAction means there is no cascade, so the database refuses to delete an approval that
        // still has checklists.
        builder.HasOne(x => x.Approval)
            .WithMany()
            .HasForeignKey(x => x.ApprovalId)
            .OnDelete(DeleteBehavior.NoAction)
            .IsRequired();

        // Only one active checklist per approval — enforced via filtered unique index
        builder.HasIndex(x => x.ApprovalId)
            .HasFilter("[IsActive] = 1")
            .IsUnique();
    }
}
