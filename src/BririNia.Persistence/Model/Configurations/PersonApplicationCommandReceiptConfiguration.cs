/*
 * Maps receipts of commands run against a person application workflow. Receipts are deleted
 * together with their workflow.
 */
using BririNia.Domain.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BririNia.Persistence.Model.Configurations;

public class PersonApplicationCommandReceiptConfiguration : IEntityTypeConfiguration<PersonApplicationCommandReceipt>
{
    public void Configure(EntityTypeBuilder<PersonApplicationCommandReceipt> builder)
    {
        builder.Property(x => x.CommandType)
            .IsRequired()
            .HasMaxLength(100);

        builder.Property(x => x.OperationId)
            .IsRequired()
            .HasMaxLength(64);

        builder.Property(x => x.RequestFingerprint)
            .IsRequired()
            .HasMaxLength(128);

        builder.Property(x => x.ResultIdentity)
            .HasMaxLength(200);

        // A second receipt whose operation id is already stored for the same submission fails on
        // insert. The same operation id may still occur under another submission.
        builder.HasIndex(x => new { x.ApplicationSubmissionId, x.OperationId })
            .IsUnique();

        // ApplicationSubmissionId here points at the workflow, whose key is that same submission
        // id.
        builder.HasOne<PersonApplicationWorkflow>(x => x.Workflow)
            .WithMany(x => x.CommandReceipts)
            .HasForeignKey(x => x.ApplicationSubmissionId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}
