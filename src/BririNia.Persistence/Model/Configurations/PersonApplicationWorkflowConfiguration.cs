/*
 * Maps the person application workflow as a one-to-one extension of an application submission that
 * shares its key. It sizes the workflow's text columns, indexes rows by stage and by intake
 * notification state, and ties seven actor-employee columns to Employee without cascades.
 */
using BririNia.Domain.Model;
using BririNia.Persistence.Model.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BririNia.Persistence.Model.Configurations;

public class PersonApplicationWorkflowConfiguration : IEntityTypeConfiguration<PersonApplicationWorkflow>
{
    public void Configure(EntityTypeBuilder<PersonApplicationWorkflow> builder)
    {
        // The key doubles as the foreign key to the submission, which allows at most one workflow
        // per submission.
        builder.HasKey(x => x.ApplicationSubmissionId);

        builder.Property(x => x.MigrationReviewReason)
            .HasMaxLength(2000);

        builder.Property(x => x.ApplicantName)
            .HasMaxLength(250);

        builder.Property(x => x.HandledApplicationType)
            .HasMaxLength(50);

        builder.Property(x => x.EmployerName)
            .HasMaxLength(250);

        builder.Property(x => x.EmployerOrganizationNumber)
            .HasMaxLength(50);

        builder.Property(x => x.InvoiceTo)
            .HasMaxLength(200);

        builder.Property(x => x.InvoiceAddress)
            .HasMaxLength(200);

        builder.Property(x => x.InvoicePostalCode)
            .HasMaxLength(20);

        builder.Property(x => x.InvoiceCity)
            .HasMaxLength(200);

        builder.Property(x => x.InvoiceEmail)
            .HasMaxLength(200);

        builder.Property(x => x.InvoiceReference)
            .HasMaxLength(200);

        builder.Property(x => x.IntakeNotificationDetail)
            .HasMaxLength(500);

        // These three members get no columns, so EF neither saves nor loads whatever they hold.
        builder.Ignore(x => x.Billing);
        builder.Ignore(x => x.RequiresMigrationReview);
        builder.Ignore(x => x.IsBillingEditable);

        builder.HasIndex(x => new { x.Stage, x.ApplicationSubmissionId });
        // The filtered index keeps only rows whose state equals 1. This raw SQL filter must change
        // if the column is renamed or the stored value moves.
        builder.HasIndex(x => x.IntakeNotificationState)
            .HasFilter("[IntakeNotificationState] = 1");

        // With NoAction, deleting a submission leaves its workflow row in place, so the database
        // rejects that delete until the workflow is removed.
        builder.HasOne<ApplicationSubmission>(x => x.ApplicationSubmission)
            .WithOne(x => x.PersonWorkflow)
            .HasForeignKey<PersonApplicationWorkflow>(x => x.ApplicationSubmissionId)
            .OnDelete(DeleteBehavior.NoAction);

        // Each listed property is an employee id with no navigation. nameof keeps these names tied
        // to the real properties, and each one gets a non-cascading Employee foreign key.
        foreach (var foreignKeyPropertyName in new[]
        {
            nameof(PersonApplicationWorkflow.MigrationResolvedByEmployeeId),
            nameof(PersonApplicationWorkflow.PaymentReceivedChangedByEmployeeId),
            nameof(PersonApplicationWorkflow.ReadyForPublicationChangedByEmployeeId),
            nameof(PersonApplicationWorkflow.ApprovedByEmployeeId),
            nameof(PersonApplicationWorkflow.RejectedByEmployeeId),
            nameof(PersonApplicationWorkflow.SentToPublicationByEmployeeId),
            nameof(PersonApplicationWorkflow.PublicationConfirmedByEmployeeId)
        })
        {
            builder.HasOne<Employee>()
                .WithMany()
                .HasForeignKey(foreignKeyPropertyName)
                .OnDelete(DeleteBehavior.NoAction);
        }
    }
}
