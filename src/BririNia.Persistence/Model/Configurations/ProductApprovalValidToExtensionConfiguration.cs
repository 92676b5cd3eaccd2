/*
 * Configures records of ValidTo extensions on a product approval. Each record is indexed by
 * approval and ExtendedAt, is deleted along with its approval, and references the extending
 * employee without cascading.
 */
using BririNia.Domain.Model;
using BririNia.Persistence.Model.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BririNia.Persistence.Model.Configurations;

public class ProductApprovalValidToExtensionConfiguration
    : IEntityTypeConfiguration<ProductApprovalValidToExtension>
{
    public void Configure(EntityTypeBuilder<ProductApprovalValidToExtension> builder)
    {
        builder.HasIndex(x => new { x.ProductApprovalId, x.ExtendedAt });
        builder.HasIndex(x => x.ExtendedByEmployeeId);

        builder.HasOne<ProductApproval>(x => x.ProductApproval)
            .WithMany()
            .HasForeignKey(x => x.ProductApprovalId)
            .OnDelete(DeleteBehavior.Cascade);

        // NoAction leaves the foreign key in force, so deleting an employee who still has
        // extension rows fails in the database.
        builder.HasOne<Employee>(x => x.ExtendedByEmployee)
            .WithMany()
            .HasForeignKey(x => x.ExtendedByEmployeeId)
            .OnDelete(DeleteBehavior.NoAction);
    }
}
