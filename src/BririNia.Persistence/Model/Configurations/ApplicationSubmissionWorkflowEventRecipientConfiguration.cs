/*
 * Maps which employees receive each submission workflow event. Recipient rows disappear with their
 * event, which in turn cascades from its submission.
 */
using BririNia.Domain.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BririNia.Persistence.Model.Configurations;

public class ApplicationSubmissionWorkflowEventRecipientConfiguration : IEntityTypeConfiguration<ApplicationSubmissionWorkflowEventRecipient>
{
    public void Configure(EntityTypeBuilder<ApplicationSubmissionWorkflowEventRecipient> builder)
    {
        // There is one row per event and employee, so an employee is never listed twice for the
        // same event.
        builder.HasKey(x => new { x.WorkflowEventId, x.EmployeeId });
        // The key begins with the event, so this separate index serves lookups by employee.
        builder.HasIndex(x => x.EmployeeId);

        builder.HasOne<ApplicationSubmissionWorkflowEvent>(x => x.WorkflowEvent)
            .WithMany(x => x.Recipients)
            .HasForeignKey(x => x.WorkflowEventId)
            .OnDelete(DeleteBehavior.Cascade);

        builder.HasOne<Employee>(x => x.Employee)
            .WithMany()
            .HasForeignKey(x => x.EmployeeId)
            .OnDelete(DeleteBehavior.NoAction);
    }
}
