/*
 * Maps the workflow events of application submissions. Events, and through their own configuration
 * their recipients, are removed when the submission is deleted.
 */
using BririNia.Domain.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BririNia.Persistence.Model.Configurations;

public class ApplicationSubmissionWorkflowEventConfiguration : IEntityTypeConfiguration<ApplicationSubmissionWorkflowEvent>
{
    public void Configure(EntityTypeBuilder<ApplicationSubmissionWorkflowEvent> builder)
    {
        builder.Property(x => x.Comment)
            .HasMaxLength(2000);

        // Supports reading one submission's events in time order, with Id breaking ties when two
        // events share the same CreatedAt.
        builder.HasIndex(x => new { x.ApplicationSubmissionId, x.CreatedAt, x.Id });
        // Lets queries find events by the acting employee.
        builder.HasIndex(x => x.ActorEmployeeId);

        builder.HasOne<ApplicationSubmission>(x => x.ApplicationSubmission)
            .WithMany(x => x.WorkflowEvents)
            .HasForeignKey(x => x.ApplicationSubmissionId)
            .OnDelete(DeleteBehavior.Cascade);

        builder.HasOne<Employee>(x => x.ActorEmployee)
            .WithMany()
            .HasForeignKey(x => x.ActorEmployeeId)
            .OnDelete(DeleteBehavior.NoAction);
    }
}
