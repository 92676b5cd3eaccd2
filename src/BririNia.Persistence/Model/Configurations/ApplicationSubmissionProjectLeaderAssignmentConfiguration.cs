/*
 * Maps the table that assigns project leaders to application submissions. Rows go away with their
 * submission, and the employee links never cascade.
 */
using BririNia.Domain.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BririNia.Persistence.Model.Configurations;

public class ApplicationSubmissionProjectLeaderAssignmentConfiguration : IEntityTypeConfiguration<ApplicationSubmissionProjectLeaderAssignment>
{
    public void Configure(EntityTypeBuilder<ApplicationSubmissionProjectLeaderAssignment> builder)
    {
        // Each leader can appear only once per submission, so inserting the same pair twice
        // violates this key.
        builder.HasKey(x => new { x.ApplicationSubmissionId, x.ProjectLeaderId });
        // The columns are in reverse order so lookups by leader can seek this index, since the key
        // starts with the submission.
        builder.HasIndex(x => new { x.ProjectLeaderId, x.ApplicationSubmissionId });

        builder.HasOne<ApplicationSubmission>(x => x.ApplicationSubmission)
            .WithMany(x => x.ProjectLeaderAssignments)
            .HasForeignKey(x => x.ApplicationSubmissionId)
            .OnDelete(DeleteBehavior.Cascade);

        // This and the next employee link use NoAction, so removing an employee causes no
        // database-side delete of these rows.
        builder.HasOne<Employee>(x => x.ProjectLeader)
            .WithMany()
            .HasForeignKey(x => x.ProjectLeaderId)
            .OnDelete(DeleteBehavior.NoAction);

        builder.HasOne<Employee>(x => x.AssignedByEmployee)
            .WithMany()
            .HasForeignKey(x => x.AssignedByEmployeeId)
            .OnDelete(DeleteBehavior.NoAction);
    }
}
