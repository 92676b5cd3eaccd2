/*
 * Configures revision portfolio messages on a product approval. Author and text columns are
 * length-capped, and messages are indexed per approval by creation time. Messages are deleted
 * along with their approval, but the employee who wrote them cannot be deleted while they remain.
 */
using BririNia.Domain.Model;
using BririNia.Persistence.Model.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BririNia.Persistence.Model.Configurations;

public class ProductApprovalRevisionPortfolioMessageConfiguration
    : IEntityTypeConfiguration<ProductApprovalRevisionPortfolioMessage>
{
    public void Configure(EntityTypeBuilder<ProductApprovalRevisionPortfolioMessage> builder)
    {
        builder.Property(x => x.AuthorName).IsRequired().HasMaxLength(200);
        builder.Property(x => x.AuthorEmail).HasMaxLength(200);
        builder.Property(x => x.Text).IsRequired().HasMaxLength(2000);

        // Lets a query for one approval's messages seek to them and read them already in CreatedAt
        // order.
        builder.HasIndex(x => new { x.ProductApprovalId, x.CreatedAt });
        builder.HasIndex(x => x.AuthorEmployeeId);

        builder.HasOne<ProductApproval>(x => x.ProductApproval)
            .WithMany()
            .HasForeignKey(x => x.ProductApprovalId)
            .OnDelete(DeleteBehavior.Cascade);

        builder.HasOne<Employee>(x => x.AuthorEmployee)
            .WithMany()
            .HasForeignKey(x => x.AuthorEmployeeId)
            .OnDelete(DeleteBehavior.NoAction);
    }
}
