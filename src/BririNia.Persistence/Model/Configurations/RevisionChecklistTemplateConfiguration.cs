/*
 * Maps RevisionChecklistTemplate for Entity Framework Core: a required name, optional description
 * and external texts with length caps, and one seeded row. The seed goes through HasData, so
 * migrations insert it with the fixed Id 1 that the seeded template sections reference. Changing
 * that Id or its values needs a new migration.
 */
using BririNia.Domain.Utility;
using BririNia.Persistence.Model.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BririNia.Persistence.Model.Configurations;

public class RevisionChecklistTemplateConfiguration : IEntityTypeConfiguration<RevisionChecklistTemplate>
{
    public void Configure(EntityTypeBuilder<RevisionChecklistTemplate> builder)
    {
        builder.Property(x => x.Name)
            .IsRequired()
            .HasMaxLength(250);

        builder.Property(x => x.Description)
            .HasMaxLength(1000);

        builder.Property(x => x.ExternalTitle)
            .HasMaxLength(250);

        builder.Property(x => x.ExternalDescription)
            .HasMaxLength(1000);

        // Seed default 5-year revision template
        builder.HasData(new RevisionChecklistTemplate
        {
            Id = 1,
            ApprovalTypeId = ApprovalTypeId.FiveYearApproval,
            Name = "Standard 5-års revisjon",
            Description = "Standard mal for 5-års revisjon av teknisk godkjenning",
            ExternalTitle = "Standard 5-års revisjon",
            ExternalDescription = "Standard mal for 5-års revisjon av teknisk godkjenning"
        });
    }
}
