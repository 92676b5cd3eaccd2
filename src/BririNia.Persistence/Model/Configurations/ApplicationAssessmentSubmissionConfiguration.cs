/*
 * Maps assessment submissions to the database: the application supplies each Id, a rationale is
 * mandatory, and a unique index lets a project leader hold at most one row per revision of a given
 * application. Rows belong to the application's internal workflow and are deleted with it, while
 * the links to the leader's assignment and to the authoring employee do not cascade.
 */
using BririNia.Domain.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BririNia.Persistence.Model.Configurations;

public class ApplicationAssessmentSubmissionConfiguration : IEntityTypeConfiguration<ApplicationAssessmentSubmission>
{
    public void Configure(EntityTypeBuilder<ApplicationAssessmentSubmission> builder)
    {
        builder.Property(x => x.Id).ValueGeneratedNever();
        builder.Property(x => x.Rationale).IsRequired().HasMaxLength(10000);
        builder.Property(x => x.Conditions).HasMaxLength(10000);
        builder.Property(x => x.EvidenceReferences).HasMaxLength(4000);
        // Inserting a second row with the same application, leader and revision fails at
        // SaveChanges.
        builder.HasIndex(x => new { x.ApplicationSubmissionId, x.ProjectLeaderId, x.Revision }).IsUnique();
        builder
            .HasOne(x => x.Workflow)
            .WithMany(x => x.AssessmentSubmissions)
            .HasForeignKey(x => x.ApplicationSubmissionId)
            .OnDelete(DeleteBehavior.Cascade);
        // HasPrincipalKey makes the assignment's application and leader pair an alternate key, so
        // that pair must be unique among assignments.
        builder
            .HasOne(x => x.Assignment)
            .WithMany(x => x.AssessmentSubmissions)
            .HasForeignKey(x => new { x.ApplicationSubmissionId, x.ProjectLeaderId })
            .HasPrincipalKey(x => new { x.ApplicationSubmissionId, x.ProjectLeaderId })
            .OnDelete(DeleteBehavior.NoAction);
        builder
            .HasOne(x => x.AuthorEmployee)
            .WithMany()
            .HasForeignKey(x => x.AuthorEmployeeId)
            .OnDelete(DeleteBehavior.NoAction);
    }
}
