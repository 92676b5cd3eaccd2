/*
 * Gives the link between a ProdocMatrix and a product group a composite key, so each pair appears
 * at most once.
 */
using BririNia.Persistence.Model.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BririNia.Persistence.Model.Configurations;

public class ProdocMatrixProductGroupConfiguration : IEntityTypeConfiguration<ProdocMatrixProductGroup>
{
    public void Configure(EntityTypeBuilder<ProdocMatrixProductGroup> builder)
    {
        builder.HasKey(x => new { x.ProdocMatrixId, x.ProductGroupId });
    }
}
