/*
 * Maps command receipts, each recording a command type, operation id, request fingerprint and
 * result identity for an application's workflow, all required.
 */
using BririNia.Domain.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BririNia.Persistence.Model.Configurations;

public class ApplicationWorkflowCommandReceiptConfiguration : IEntityTypeConfiguration<ApplicationWorkflowCommandReceipt>
{
    public void Configure(EntityTypeBuilder<ApplicationWorkflowCommandReceipt> builder)
    {
        builder.Property(x => x.CommandType).IsRequired().HasMaxLength(200);
        builder.Property(x => x.OperationId).IsRequired().HasMaxLength(200);
        builder.Property(x => x.RequestFingerprint).IsRequired().HasMaxLength(128);
        builder.Property(x => x.ResultIdentity).IsRequired().HasMaxLength(500);
        // Only one receipt may exist per application, command type and operation id, so saving a
        // second receipt for the same operation fails at the database.
        builder.HasIndex(x => new { x.ApplicationSubmissionId, x.CommandType, x.OperationId }).IsUnique();
        builder
            .HasOne(x => x.Workflow)
            .WithMany(x => x.CommandReceipts)
            .HasForeignKey(x => x.ApplicationSubmissionId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}
