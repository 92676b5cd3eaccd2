/*
 * Keys each submission's product group link by the pair of submission id and product group id, so
 * one pair can be stored only once.
 */
using BririNia.Domain.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BririNia.Persistence.Model.Configurations;

public class ApplicationSubmissionProductGroupConfiguration : IEntityTypeConfiguration<ApplicationSubmissionProductGroup>
{
    public void Configure(EntityTypeBuilder<ApplicationSubmissionProductGroup> builder)
    {
        builder.HasKey(x => new { x.ApplicationSubmissionId, x.ProductGroupId });
    }
}
