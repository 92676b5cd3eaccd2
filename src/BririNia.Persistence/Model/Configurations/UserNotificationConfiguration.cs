/*
 * Maps the shared notification table. Both notification subtypes are stored in it and told apart
 * by the Type column. It has required, capped text fields, recipient-first indexes, and three
 * foreign keys that never cascade.
 */
using BririNia.Domain.Model;
using BririNia.Persistence.Model.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BririNia.Persistence.Model.Configurations;

public class UserNotificationConfiguration : IEntityTypeConfiguration<UserNotification>
{
    public void Configure(EntityTypeBuilder<UserNotification> builder)
    {
        // Type stores "RevisionPortfolioMessage" or "RevisionChecklistMessage", and EF reads it to
        // decide which subtype to materialize. If a value is renamed here, existing rows keep the
        // old value, which EF no longer recognizes.
        builder.HasDiscriminator(x => x.Type)
            .HasValue<RevisionPortfolioMessageNotification>("RevisionPortfolioMessage")
            .HasValue<RevisionChecklistMessageNotification>("RevisionChecklistMessage");

        builder.Property(x => x.Type).IsRequired().HasMaxLength(80);
        builder.Property(x => x.ApprovalLabel).IsRequired().HasMaxLength(80);
        builder.Property(x => x.ApprovalName).IsRequired().HasMaxLength(250);
        builder.Property(x => x.ActorDisplayName).IsRequired().HasMaxLength(200);
        builder.Property(x => x.NoteSnippet).IsRequired().HasMaxLength(240);

        builder.HasIndex(x => new { x.RecipientEmployeeId, x.ReadAt, x.CreatedAt });
        builder.HasIndex(x => new { x.RecipientEmployeeId, x.CreatedAt });

        builder.HasOne<Employee>(x => x.RecipientEmployee)
            .WithMany()
            .HasForeignKey(x => x.RecipientEmployeeId)
            .OnDelete(DeleteBehavior.NoAction);

        builder.HasOne<Employee>(x => x.ActorEmployee)
            .WithMany()
            .HasForeignKey(x => x.ActorEmployeeId)
            .OnDelete(DeleteBehavior.NoAction);

        // With NoAction here, deleting a product approval that still has notifications fails
        // instead of removing them.
        builder.HasOne<ProductApproval>(x => x.ProductApproval)
            .WithMany()
            .HasForeignKey(x => x.ProductApprovalId)
            .OnDelete(DeleteBehavior.NoAction);
    }
}
