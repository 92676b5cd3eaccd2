/*
 * Maps Approval to one table-per-hierarchy table: it caps string lengths, adds a filtered unique
 * index on numbers and links each approval to its type, status, officers and initial project.
 */
using BririNia.Domain.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BririNia.Persistence.Model.Configurations
{
    public class ApprovalConfiguration : IEntityTypeConfiguration<Approval>
    {
        public void Configure(EntityTypeBuilder<Approval> builder)
        {
            // Subclasses share one table, and EF Core writes each row's concrete type into this
            // column, so it must be present.
            builder.HasDiscriminator(x => x.Discriminator);

            // Carries Discriminator inside the index so that a lookup by Id can read the row's
            // type without touching the table.
            builder.HasIndex(a => a.Id).IncludeProperties(a => a.Discriminator);

            builder.Property(x => x.Discriminator)
                .HasMaxLength(128)
                .IsRequired();

            builder.Property(x => x.Number)
                .HasMaxLength(25)
                .IsRequired();

            // Unique only where ApprovalTypeId is 3. Two rows of (3, "A-1") fail, while two rows
            // of (2, "A-1") are allowed.
            builder.HasIndex(x => new
            {
                x.ApprovalTypeId,
                x.Number
            })
            .HasFilter("[ApprovalTypeId] = 3")
            .IsUnique(true);

            builder.Property(x => x.Name)
                .HasMaxLength(250)
                .IsRequired();

            builder.Property(x => x.StatusChangedBy)
                .HasMaxLength(50);

            builder.HasOne(a => a.ApprovalType)
                .WithMany()
                .IsRequired(true)
                .HasForeignKey(a => a.ApprovalTypeId);

            builder.HasOne(a => a.ApprovalStatus)
                .WithMany()
                .IsRequired(true)
                .HasForeignKey(a => a.ApprovalStatusId);

            // This and the links below set no IsRequired, so whether each is optional follows the
            // nullability of its key property.
            builder.HasOne(a => a.ApprovalOfficer)
                .WithMany()
                .HasForeignKey(x => x.ApprovalOfficerId);

            builder.HasOne(a => a.HeadOfResearch)
                .WithMany()
                .HasForeignKey(x => x.HeadOfResearchId);

            builder.HasOne(a => a.RevisionOfficer)
                .WithMany()
                .HasForeignKey(x => x.RevisionOfficerId);

            builder.HasOne(a => a.QualityAssurer)
                .WithMany()
                .HasForeignKey(x => x.QualityAssurerId);

            builder.HasOne(a => a.InitialProject)
                .WithMany()
                .HasForeignKey(a => a.InitialProjectId);
        }
    }
}
