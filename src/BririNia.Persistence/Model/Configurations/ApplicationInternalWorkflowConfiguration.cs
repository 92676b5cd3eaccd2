/*
 * Maps the internal workflow as a one-to-one extension of an application submission, with reviewed
 * company and product details kept as bounded text. It also points at whichever recommendation is
 * current, which may be absent.
 */
using BririNia.Domain.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BririNia.Persistence.Model.Configurations;

public class ApplicationInternalWorkflowConfiguration : IEntityTypeConfiguration<ApplicationInternalWorkflow>
{
    public void Configure(EntityTypeBuilder<ApplicationInternalWorkflow> builder)
    {
        // Using the submission id as primary key means each submission has at most one workflow
        // row, and deleting the submission cascades to it.
        builder.HasKey(x => x.ApplicationSubmissionId);

        builder.Property(x => x.ReviewedCompanyName).HasMaxLength(500);
        builder.Property(x => x.ReviewedCompanyOrganizationNumber).HasMaxLength(100);
        builder.Property(x => x.ReviewedClassification).HasMaxLength(500);
        builder.Property(x => x.ReviewedProductType).HasMaxLength(500);
        builder.Property(x => x.ReviewedProductGroupIds).HasMaxLength(4000);

        builder
            .HasOne(x => x.ApplicationSubmission)
            .WithOne(x => x.InternalWorkflow)
            .HasForeignKey<ApplicationInternalWorkflow>(x => x.ApplicationSubmissionId)
            .OnDelete(DeleteBehavior.Cascade);

        builder
            .HasOne(x => x.CurrentRecommendation)
            .WithMany()
            .HasForeignKey(x => x.CurrentRecommendationId)
            .IsRequired(false)
            .OnDelete(DeleteBehavior.NoAction);
    }
}
