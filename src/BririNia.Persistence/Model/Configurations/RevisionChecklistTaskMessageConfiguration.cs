/*
 * Maps RevisionChecklistTaskMessage for Entity Framework Core: each message needs an author email
 * and an external comment and belongs to a section. It may also point to a task and to an earlier
 * message it replies to, and has capped file name, type and storage key columns.
 */
using BririNia.Domain.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BririNia.Persistence.Model.Configurations;

public class RevisionChecklistTaskMessageConfiguration : IEntityTypeConfiguration<RevisionChecklistTaskMessage>
{
    public void Configure(EntityTypeBuilder<RevisionChecklistTaskMessage> builder)
    {
        builder.Property(x => x.AuthorEmail)
            .IsRequired()
            .HasMaxLength(200);

        builder.Property(x => x.ExternalComment)
            .IsRequired()
            .HasMaxLength(2000);

        builder.Property(x => x.FileName)
            .HasMaxLength(250);

        builder.Property(x => x.FileType)
            .HasMaxLength(50);

        builder.Property(x => x.StorageKey)
            .HasMaxLength(500);

        builder.HasOne(x => x.Section)
            .WithMany()
            .HasForeignKey(x => x.RevisionChecklistSectionId)
            .IsRequired()
            .OnDelete(DeleteBehavior.Cascade);

        // ClientSetNull clears this key only on messages EF is tracking when their task is
        // deleted. The database does not clear it, so deleting a task whose messages are not
        // loaded hits the foreign key. The reply link below works the same way.
        builder.HasOne(x => x.Task)
            .WithMany()
            .HasForeignKey(x => x.RevisionChecklistTaskId)
            .IsRequired(false)
            .OnDelete(DeleteBehavior.ClientSetNull);

        // Self-referential FK for threaded replies
        builder.HasOne(x => x.ReplyToMessage)
            .WithMany()
            .HasForeignKey(x => x.ReplyToMessageId)
            .IsRequired(false)
            .OnDelete(DeleteBehavior.ClientSetNull);
    }
}
