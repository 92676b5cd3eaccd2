/*
 * Maps research recommendations, each with a required summary and a required list of included
 * assessment revision ids stored as text, owned by one workflow and deleted with it.
 */
using BririNia.Domain.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BririNia.Persistence.Model.Configurations;

public class ApplicationResearchRecommendationConfiguration : IEntityTypeConfiguration<ApplicationResearchRecommendation>
{
    public void Configure(EntityTypeBuilder<ApplicationResearchRecommendation> builder)
    {
        builder.Property(x => x.Summary).IsRequired().HasMaxLength(10000);
        builder.Property(x => x.Conditions).HasMaxLength(10000);
        builder.Property(x => x.IncludedAssessmentRevisionIds).IsRequired().HasMaxLength(10000);
        builder.Property(x => x.ExcludedAssignments).HasMaxLength(10000);
        // The index is not unique, so several recommendations can share a round; Id follows Round
        // in the key to order them.
        builder.HasIndex(x => new { x.ApplicationSubmissionId, x.Round, x.Id });
        builder
            .HasOne(x => x.Workflow)
            .WithMany(x => x.Recommendations)
            .HasForeignKey(x => x.ApplicationSubmissionId)
            .OnDelete(DeleteBehavior.Cascade);
        builder
            .HasOne(x => x.AuthorEmployee)
            .WithMany()
            .HasForeignKey(x => x.AuthorEmployeeId)
            .OnDelete(DeleteBehavior.NoAction);
    }
}
