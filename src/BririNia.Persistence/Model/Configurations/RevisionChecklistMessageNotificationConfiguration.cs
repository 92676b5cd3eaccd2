/*
 * Adds the index, uniqueness rule and message relationship specific to the checklist notification
 * subtype; the shared columns and relationships come from the base notification configuration.
 */
using BririNia.Domain.Model;
using BririNia.Persistence.Model.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BririNia.Persistence.Model.Configurations;

public class RevisionChecklistMessageNotificationConfiguration
    : IEntityTypeConfiguration<RevisionChecklistMessageNotification>
{
    public void Configure(EntityTypeBuilder<RevisionChecklistMessageNotification> builder)
    {
        builder.HasIndex(x => x.RevisionChecklistTaskMessageId);

        // Since Type is the discriminator, this allows at most one checklist notification per
        // recipient and task message; a repeat insert fails on save.
        builder.HasIndex(x => new { x.RecipientEmployeeId, x.Type, x.RevisionChecklistTaskMessageId })
            .IsUnique();

        builder.HasOne<RevisionChecklistTaskMessage>(x => x.RevisionChecklistTaskMessage)
            .WithMany()
            .HasForeignKey(x => x.RevisionChecklistTaskMessageId)
            .OnDelete(DeleteBehavior.NoAction);
    }
}
