/*
 * Maps a product approval's frequencies, holder contact and control project. It also maps three
 * join tables that attach product groups, Cpr groups and product standards to a product approval,
 * each keyed on its pair of ids with no collection declared on either side.
 */
using BririNia.Domain.Model;
using BririNia.Domain.Utility;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BririNia.Persistence.Model.Configurations
{
    public class ProductApprovalConfiguration : IEntityTypeConfiguration<ProductApproval>
    {
        public void Configure(EntityTypeBuilder<ProductApproval> builder)
        {
            // Inspection and control frequencies are both required, so every product approval
            // needs both ids set.
            builder.HasOne(a => a.InspectionFrequency)
                .WithMany()
                .IsRequired(true)
                .HasForeignKey(a => a.InspectionFrequencyId);

            builder.HasOne(a => a.ControlFrequency)
                .WithMany()
                .IsRequired(true)
                .HasForeignKey(a => a.ControlFrequencyId);

            // Holder contact and control project set no IsRequired, so their optionality follows
            // the nullability of their key properties.
            builder.HasOne(x => x.HolderContact)
                .WithMany()
                .HasForeignKey(x => x.HolderContactId);

            builder.HasOne(x => x.ControlProject)
                .WithMany()
                .HasForeignKey(x => x.ControlProjectId);

            // If the property still holds its CLR default at insert, EF Core leaves the column out
            // and the database fills in RevisionPortfolioRoutingMode.Default.
            builder.Property(x => x.RevisionPortfolioRoutingMode)
                .HasDefaultValue(RevisionPortfolioRoutingMode.Default);

            builder.Property(x => x.RevisionPortfolioRoutingReason)
                .HasMaxLength(500);
        }
    }

    public class ProductApprovalProductGroupConfiguration : IEntityTypeConfiguration<ProductApprovalProductGroup>
    {
        public void Configure(EntityTypeBuilder<ProductApprovalProductGroup> builder)
        {
            // Example: (7, 2) can be stored once. A second (7, 2) breaks the key, while (7, 3) is
            // a new link.
            builder.HasKey(k => new { k.ProductApprovalId, k.ProductGroupId });

            builder.HasOne(x => x.ProductApproval)
                .WithMany()
                .HasForeignKey(x => x.ProductApprovalId);

            builder.HasOne(x => x.ProductGroup)
                .WithMany()
                .HasForeignKey(x => x.ProductGroupId);
        }
    }

    public class ProductApprovalCprGroupConfiguration : IEntityTypeConfiguration<ProductApprovalCprGroup>
    {
        public void Configure(EntityTypeBuilder<ProductApprovalCprGroup> builder)
        {
            builder.HasKey(k => new { k.ProductApprovalId, k.CprGroupId });

            builder.HasOne(x => x.ProductApproval)
                .WithMany()
                .HasForeignKey(x => x.ProductApprovalId);

            // CprGroupId is both half of the key and the foreign key, so a link can only be saved
            // for a Cpr group that exists.
            builder.HasOne(x => x.CprGroup)
                .WithMany()
                .HasForeignKey(x => x.CprGroupId);
        }
    }

    public class ProductApprovalProductStandardConfiguration : IEntityTypeConfiguration<ProductApprovalProductStandard>
    {
        public void Configure(EntityTypeBuilder<ProductApprovalProductStandard> builder)
        {
            // Follows the same pair-key pattern as the two join tables above, here for product
            // standards.
            builder.HasKey(k => new { k.ProductApprovalId, k.ProductStandardId });

            builder.HasOne(x => x.ProductApproval)
                .WithMany()
                .HasForeignKey(x => x.ProductApprovalId);

            builder.HasOne(x => x.ProductStandard)
                .WithMany()
                .HasForeignKey(x => x.ProductStandardId);
        }
    }
}
