/*
 * Entity Framework Core mappings for three number entities and three join entities. Each number
 * entity stores a required Number with its own length cap (12, 7 or 13 characters) under a unique
 * index. Each join entity links one ProductApproval to one number row through a composite key of
 * both foreign keys. Because every WithMany() call is empty, the join rows are reachable only from
 * the join side, with no collection on ProductApproval or the number entities.
 */
using BririNia.Domain.Model;
using BririNia.Persistence.Model.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BririNia.Persistence.Model.Configurations
{
    public class NobbConfiguration : IEntityTypeConfiguration<Nobb>
    {
        public void Configure(EntityTypeBuilder<Nobb> builder)
        {
            builder.Property(x => x.Number).HasMaxLength(12);
            builder.Property(x => x.Number).IsRequired();
            // With this unique index, saving a second row with the same Number fails at the
            // database.
            builder.HasIndex(x => x.Number).IsUnique();
        }
    }
    public class NrfConfiguration : IEntityTypeConfiguration<Nrf>
    {
        public void Configure(EntityTypeBuilder<Nrf> builder)
        {
            // Same pattern as the entity above, with a 7-character cap.
            builder.Property(x => x.Number).HasMaxLength(7);
            builder.Property(x => x.Number).IsRequired();
            builder.HasIndex(x => x.Number).IsUnique();
        }
    }
    public class GtinConfiguration : IEntityTypeConfiguration<Gtin>
    {
        public void Configure(EntityTypeBuilder<Gtin> builder)
        {
            builder.Property(x => x.Number).HasMaxLength(13);
            builder.Property(x => x.Number).IsRequired();
            builder.HasIndex(x => x.Number).IsUnique();
        }
    }

    public class ProductApprovalNobbConfiguration : IEntityTypeConfiguration<ProductApprovalNobb>
    {
        public void Configure(EntityTypeBuilder<ProductApprovalNobb> builder)
        {
            // The composite key lets a given approval and number pair appear only once, while one
            // approval can still link to many numbers.
            builder.HasKey(k => new { k.ProductApprovalId, k.NobbId });
            // With an empty WithMany(), the relationship has no inverse collection.
            builder.HasOne<ProductApproval>(x => x.ProductApproval)
                .WithMany()
                .HasForeignKey(x => x.ProductApprovalId);
            builder.HasOne<Nobb>(x => x.Nobb)
                .WithMany()
                .HasForeignKey(x => x.NobbId);
        }
    }
    public class ProductApprovalNrfConfiguration : IEntityTypeConfiguration<ProductApprovalNrf>
    {
        public void Configure(EntityTypeBuilder<ProductApprovalNrf> builder)
        {
            builder.HasKey(k => new { k.ProductApprovalId, k.NrfId });
            builder.HasOne<ProductApproval>(x => x.ProductApproval)
                .WithMany()
                .HasForeignKey(x => x.ProductApprovalId);
            builder.HasOne<Nrf>(x => x.Nrf)
                .WithMany()
                .HasForeignKey(x => x.NrfId);
        }
    }

    public class ProductApprovalGtinConfiguration : IEntityTypeConfiguration<ProductApprovalGtin>
    {
        public void Configure(EntityTypeBuilder<ProductApprovalGtin> builder)
        {
            // Same shape as the two join mappings above, keyed on the approval id and GtinId.
            builder.HasKey(k => new { k.ProductApprovalId, k.GtinId });
            builder.HasOne<ProductApproval>(x => x.ProductApproval)
                .WithMany()
                .HasForeignKey(x => x.ProductApprovalId);
            builder.HasOne<Gtin>(x => x.Gtin)
                .WithMany()
                .HasForeignKey(x => x.GtinId);
        }
    }

}
