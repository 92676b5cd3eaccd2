/*
 * Links each follow-up to a required product and a required type, and to an officer and a
 * manufacturer whose requiredness follows their key properties.
 */
using BririNia.Domain.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BririNia.Persistence.Model.Configurations
{
    public class FollowUpConfiguration : IEntityTypeConfiguration<FollowUp>
    {
        public void Configure(EntityTypeBuilder<FollowUp> builder)
        {
            // IsRequired comes after HasForeignKey here and before it on the type link below; the
            // order of these calls gives the same result.
            builder.HasOne(x => x.Product)
                .WithMany()
                .HasForeignKey(x => x.ProductId)
                .IsRequired();

            builder.HasOne(a => a.Type)
                .WithMany()
                .IsRequired(true)
                .HasForeignKey(a => a.TypeId);

            builder.HasOne(x => x.Officer)
                .WithMany()
                .HasForeignKey(x => x.OfficerId);

            builder.HasOne(x => x.Manufacturer)
                .WithMany()
                .HasForeignKey(x => x.ManufacturerId);
        }
    }
}
