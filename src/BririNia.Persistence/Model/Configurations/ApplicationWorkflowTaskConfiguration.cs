/*
 * Maps workflow tasks, each owned by a workflow and deleted with it, and assigned to an employee
 * through a link that does not cascade.
 */
using BririNia.Domain.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BririNia.Persistence.Model.Configurations;

public class ApplicationWorkflowTaskConfiguration : IEntityTypeConfiguration<ApplicationWorkflowTask>
{
    public void Configure(EntityTypeBuilder<ApplicationWorkflowTask> builder)
    {
        builder.Property(x => x.PolicyVersion).HasMaxLength(100);
        builder.Property(x => x.AssignedRole).HasMaxLength(100);
        builder.Property(x => x.WaitingReason).HasMaxLength(2000);
        // At most one task may exist per application, type, round and generation, so a second task
        // of the same type and round needs a different generation.
        builder.HasIndex(x => new { x.ApplicationSubmissionId, x.Type, x.Round, x.Generation }).IsUnique();
        // Key order matches finding an employee's tasks in a given state, ordered by due date.
        builder.HasIndex(x => new { x.AssignedEmployeeId, x.State, x.DueAt });
        builder
            .HasOne(x => x.Workflow)
            .WithMany(x => x.Tasks)
            .HasForeignKey(x => x.ApplicationSubmissionId)
            .OnDelete(DeleteBehavior.Cascade);
        builder
            .HasOne(x => x.AssignedEmployee)
            .WithMany()
            .HasForeignKey(x => x.AssignedEmployeeId)
            .OnDelete(DeleteBehavior.NoAction);
    }
}
