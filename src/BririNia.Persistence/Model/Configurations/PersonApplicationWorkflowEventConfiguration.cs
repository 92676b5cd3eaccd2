/*
 * Maps the event history of a person application workflow. Events are deleted with their workflow,
 * while the acting employee link never cascades.
 */
using BririNia.Domain.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BririNia.Persistence.Model.Configurations;

public class PersonApplicationWorkflowEventConfiguration : IEntityTypeConfiguration<PersonApplicationWorkflowEvent>
{
    public void Configure(EntityTypeBuilder<PersonApplicationWorkflowEvent> builder)
    {
        builder.Property(x => x.Comment)
            .HasMaxLength(2000);

        // Serves time-ordered reads of one workflow's events, with Id ordering any events that
        // share a CreatedAt.
        builder.HasIndex(x => new { x.ApplicationSubmissionId, x.CreatedAt, x.Id });

        builder.HasOne<PersonApplicationWorkflow>(x => x.Workflow)
            .WithMany(x => x.Events)
            .HasForeignKey(x => x.ApplicationSubmissionId)
            .OnDelete(DeleteBehavior.Cascade);

        builder.HasOne<Employee>(x => x.ActorEmployee)
            .WithMany()
            .HasForeignKey(x => x.ActorEmployeeId)
            .OnDelete(DeleteBehavior.NoAction);
    }
}
