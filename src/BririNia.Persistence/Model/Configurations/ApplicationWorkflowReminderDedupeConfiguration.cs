/*
 * Maps reminder dedupe rows: a unique index allows each reminder key once per application, so a
 * second insert of the same key fails, and rows are deleted with the submission itself rather than
 * with the workflow.
 */
using BririNia.Domain.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BririNia.Persistence.Model.Configurations;

public class ApplicationWorkflowReminderDedupeConfiguration : IEntityTypeConfiguration<ApplicationWorkflowReminderDedupe>
{
    public void Configure(EntityTypeBuilder<ApplicationWorkflowReminderDedupe> builder)
    {
        builder.Property(x => x.ReminderKey).IsRequired().HasMaxLength(300);
        builder.HasIndex(x => new { x.ApplicationSubmissionId, x.ReminderKey }).IsUnique();
        builder
            .HasOne(x => x.ApplicationSubmission)
            .WithMany()
            .HasForeignKey(x => x.ApplicationSubmissionId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}
