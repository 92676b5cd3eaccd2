/*
 * Maps internal attachments, storing the file's path, name and content type as required bounded
 * strings with an application-supplied Id. Each attachment belongs to one workflow and is removed
 * with it; it may also point at a follow-up and records the uploading employee, and neither of
 * those links cascades.
 */
using BririNia.Domain.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BririNia.Persistence.Model.Configurations;

public class ApplicationInternalAttachmentConfiguration : IEntityTypeConfiguration<ApplicationInternalAttachment>
{
    public void Configure(EntityTypeBuilder<ApplicationInternalAttachment> builder)
    {
        builder.Property(x => x.Id).ValueGeneratedNever();
        builder.Property(x => x.StoragePath).IsRequired().HasMaxLength(1000);
        builder.Property(x => x.FileName).IsRequired().HasMaxLength(500);
        builder.Property(x => x.ContentType).IsRequired().HasMaxLength(200);
        builder.Property(x => x.SourceDescription).HasMaxLength(2000);
        // Key order serves listing one application's attachments by upload time, with Id
        // separating uploads that share a timestamp.
        builder.HasIndex(x => new { x.ApplicationSubmissionId, x.UploadedAt, x.Id });

        builder
            .HasOne(x => x.Workflow)
            .WithMany(x => x.Attachments)
            .HasForeignKey(x => x.ApplicationSubmissionId)
            .OnDelete(DeleteBehavior.Cascade);

        builder
            .HasOne(x => x.FollowUp)
            .WithMany()
            .HasForeignKey(x => x.FollowUpId)
            .OnDelete(DeleteBehavior.NoAction);

        builder
            .HasOne(x => x.UploadedByEmployee)
            .WithMany()
            .HasForeignKey(x => x.UploadedByEmployeeId)
            .OnDelete(DeleteBehavior.NoAction);
    }
}
