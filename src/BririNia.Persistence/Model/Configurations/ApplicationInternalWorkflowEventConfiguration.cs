/*
 * Maps the workflow's event log: each event is tied to one workflow and deleted with it, and it
 * may name an acting employee through a link that does not cascade.
 */
using BririNia.Domain.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BririNia.Persistence.Model.Configurations;

public class ApplicationInternalWorkflowEventConfiguration : IEntityTypeConfiguration<ApplicationInternalWorkflowEvent>
{
    public void Configure(EntityTypeBuilder<ApplicationInternalWorkflowEvent> builder)
    {
        builder.Property(x => x.Reason).HasMaxLength(4000);
        builder.Property(x => x.CorrelationId).HasMaxLength(200);
        builder.Property(x => x.IdempotencyKey).HasMaxLength(200);
        builder.Property(x => x.RuleId).HasMaxLength(200);
        builder.Property(x => x.RuleVersion).HasMaxLength(100);
        builder.HasIndex(x => new { x.ApplicationSubmissionId, x.CreatedAt, x.Id });
        // The filter leaves events without an idempotency key unconstrained, while a non-null key
        // may appear once per application; for example, key K on two events of one application is
        // rejected, but K on events of two different applications is allowed.
        builder.HasIndex(x => new { x.ApplicationSubmissionId, x.IdempotencyKey }).IsUnique().HasFilter("[IdempotencyKey] IS NOT NULL");
        builder
            .HasOne(x => x.Workflow)
            .WithMany(x => x.Events)
            .HasForeignKey(x => x.ApplicationSubmissionId)
            .OnDelete(DeleteBehavior.Cascade);
        builder
            .HasOne(x => x.ActorEmployee)
            .WithMany()
            .HasForeignKey(x => x.ActorEmployeeId)
            .OnDelete(DeleteBehavior.NoAction);
    }
}
