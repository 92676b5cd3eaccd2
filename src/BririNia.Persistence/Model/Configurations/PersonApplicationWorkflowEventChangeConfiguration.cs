/*
 * Maps per-field change records of person application workflow events. Deleting an event, or the
 * workflow above it, removes its changes.
 */
using BririNia.Domain.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BririNia.Persistence.Model.Configurations;

public class PersonApplicationWorkflowEventChangeConfiguration : IEntityTypeConfiguration<PersonApplicationWorkflowEventChange>
{
    public void Configure(EntityTypeBuilder<PersonApplicationWorkflowEventChange> builder)
    {
        builder.Property(x => x.Field)
            .IsRequired()
            .HasMaxLength(100);

        // Unlike Field, OldValue and NewValue stay nullable, so a change can record a missing
        // value on either side.
        builder.Property(x => x.OldValue)
            .HasMaxLength(200);

        builder.Property(x => x.NewValue)
            .HasMaxLength(200);

        builder.HasOne<PersonApplicationWorkflowEvent>(x => x.Event)
            .WithMany(x => x.Changes)
            .HasForeignKey(x => x.EventId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}
