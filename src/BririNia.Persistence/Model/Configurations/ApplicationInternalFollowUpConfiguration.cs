/*
 * Maps internal follow-ups for an application: only the reason is required, while the question,
 * contact details, received note, review fields and affected assessment list are bounded optional
 * text. Each follow-up is deleted along with its workflow and can refer to three separate
 * employees: requesting, coordinating and target reviewer.
 */
using BririNia.Domain.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BririNia.Persistence.Model.Configurations;

public class ApplicationInternalFollowUpConfiguration : IEntityTypeConfiguration<ApplicationInternalFollowUp>
{
    public void Configure(EntityTypeBuilder<ApplicationInternalFollowUp> builder)
    {
        builder.Property(x => x.Id).ValueGeneratedNever();
        builder.Property(x => x.Reason).IsRequired().HasMaxLength(4000);
        builder.Property(x => x.Question).HasMaxLength(4000);
        builder.Property(x => x.ContactChannel).HasMaxLength(100);
        builder.Property(x => x.ContactReference).HasMaxLength(1000);
        builder.Property(x => x.ReceivedNote).HasMaxLength(10000);
        builder.Property(x => x.ReviewOutcome).HasMaxLength(4000);
        builder.Property(x => x.ReviewReason).HasMaxLength(4000);
        // Affected assessment ids sit in one string column rather than a relation, so no foreign
        // key checks them against assessment rows.
        builder.Property(x => x.AffectedAssessmentIds).HasMaxLength(10000);

        builder
            .HasOne(x => x.Workflow)
            .WithMany(x => x.FollowUps)
            .HasForeignKey(x => x.ApplicationSubmissionId)
            .OnDelete(DeleteBehavior.Cascade);

        // With NoAction, deleting an employee still referenced here is refused by the database
        // instead of removing follow-ups.
        builder
            .HasOne(x => x.RequestingEmployee)
            .WithMany()
            .HasForeignKey(x => x.RequestingEmployeeId)
            .OnDelete(DeleteBehavior.NoAction);

        builder
            .HasOne(x => x.CoordinatorEmployee)
            .WithMany()
            .HasForeignKey(x => x.CoordinatorEmployeeId)
            .OnDelete(DeleteBehavior.NoAction);

        builder
            .HasOne(x => x.TargetReviewerEmployee)
            .WithMany()
            .HasForeignKey(x => x.TargetReviewerEmployeeId)
            .OnDelete(DeleteBehavior.NoAction);
    }
}
