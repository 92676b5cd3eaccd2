/*
 * Links an ApprovalDuplicate row to its main certificate and its duplicate certificate, each with
 * its own delete rule.
 */
using BririNia.Domain.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BririNia.Persistence.Model.Configurations
{
    public class ApprovalDuplicateConfiguration : IEntityTypeConfiguration<ApprovalDuplicate>
    {
        public void Configure(EntityTypeBuilder<ApprovalDuplicate> builder)
        {
            // With NoAction, the database refuses to delete a main certificate while duplicate
            // rows still point at it.
            builder.HasOne(x => x.MainCertificate)
                .WithMany()
                .HasForeignKey(x => x.MainCertificateId)
                .OnDelete(DeleteBehavior.NoAction);

            // Deleting the duplicate certificate also deletes this row.
            builder.HasOne(x => x.DuplicateCertificate)
                .WithMany()
                .HasForeignKey(x => x.DuplicateCertificateId)
                .OnDelete(DeleteBehavior.Cascade);
        }
    }
}
