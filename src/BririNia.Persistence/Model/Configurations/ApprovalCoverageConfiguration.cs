/*
 * Links an ApprovalCoverage row to the approval that covers and the certificate that is covered,
 * each with its own delete rule.
 */
using BririNia.Domain.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BririNia.Persistence.Model.Configurations
{
    public class ApprovalCoverageConfiguration : IEntityTypeConfiguration<ApprovalCoverage>
    {
        public void Configure(EntityTypeBuilder<ApprovalCoverage> builder)
        {
            // With NoAction, the database refuses to delete a covering approval while coverage
            // rows still point at it.
            builder.HasOne(x => x.CoveringApproval)
                .WithMany()
                .HasForeignKey(x => x.CoveringApprovalId)
                .OnDelete(DeleteBehavior.NoAction);

            // Deleting the covered certificate also deletes its coverage rows.
            builder.HasOne(x => x.CoveredCertificate)
                .WithMany()
                .HasForeignKey(x => x.CoveredCertificateId)
                .OnDelete(DeleteBehavior.Cascade);
        }
    }
}
