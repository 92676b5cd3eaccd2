/*
 * Configures two reporting tables. Per-approval snapshots are deleted along with their approval
 * and are indexed by date, approval and type. Aggregated snapshot counts are indexed by date,
 * category, type and group.
 */
using BririNia.Domain.Model;
using BririNia.Persistence.Model.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BririNia.Persistence.Model.Configurations;

public class ApprovalSnapshotConfiguration : IEntityTypeConfiguration<ApprovalSnapshot>
{
    public void Configure(EntityTypeBuilder<ApprovalSnapshot> builder)
    {
        // Deleting an approval removes all of its snapshots.
        builder.HasOne(x => x.Approval)
            .WithMany()
            .HasForeignKey(x => x.ApprovalId)
            .OnDelete(DeleteBehavior.Cascade);

        // Composite index for queries that filter on date and then on approval type.
        builder.HasIndex(x => new { x.SnapshotDate, x.ApprovalTypeId });

        builder.HasIndex(x => x.ApprovalId);

        builder.HasIndex(x => x.SnapshotDate);
    }
}

public class ApprovalSnapshotCountConfiguration : IEntityTypeConfiguration<ApprovalSnapshotCount>
{
    public void Configure(EntityTypeBuilder<ApprovalSnapshotCount> builder)
    {
        builder.Property(x => x.GroupName)
            .HasMaxLength(150);

        builder.HasIndex(x => x.SnapshotDate);

        builder.HasIndex(x => new
        {
            x.SnapshotDate,
            x.Category,
            x.ApprovalTypeId
        });

        builder.HasIndex(x => new
        {
            x.SnapshotDate,
            x.Category,
            x.GroupId
        });

        // Only this index is unique, so inserting a second count for an existing date, category,
        // type and group combination fails with a key violation.
        builder.HasIndex(x => new
        {
            x.SnapshotDate,
            x.Category,
            x.ApprovalTypeId,
            x.GroupId
        }).IsUnique();
    }
}
