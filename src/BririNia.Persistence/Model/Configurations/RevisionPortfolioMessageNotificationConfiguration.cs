/*
 * Adds portfolio-message indexes and the message relationship to the portfolio notification
 * subtype, on top of the shared notification mapping.
 */
using BririNia.Persistence.Model.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BririNia.Persistence.Model.Configurations;

public class RevisionPortfolioMessageNotificationConfiguration
    : IEntityTypeConfiguration<RevisionPortfolioMessageNotification>
{
    public void Configure(EntityTypeBuilder<RevisionPortfolioMessageNotification> builder)
    {
        builder.HasIndex(x => new { x.ProductApprovalId, x.RevisionPortfolioMessageId });

        // Saving a second notification of the same type for the same recipient and message fails
        // in the database, so callers that may repeat a notification must check first or handle
        // the failure.
        builder.HasIndex(x => new { x.RecipientEmployeeId, x.Type, x.RevisionPortfolioMessageId })
            .IsUnique();

        builder.HasOne<ProductApprovalRevisionPortfolioMessage>(x => x.RevisionPortfolioMessage)
            .WithMany()
            .HasForeignKey(x => x.RevisionPortfolioMessageId)
            .OnDelete(DeleteBehavior.NoAction);
    }
}
