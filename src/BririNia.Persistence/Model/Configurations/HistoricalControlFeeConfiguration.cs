/*
 * Maps historical control fees to the HistoricalControlFees table and ties each fee to a project
 * through ProjectId, with no navigation property on either side.
 */
using BririNia.Domain.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BririNia.Persistence.Model.Configurations
{
    public class HistoricalControlFeeConfiguration : IEntityTypeConfiguration<HistoricalControlFee>
    {
        public void Configure(EntityTypeBuilder<HistoricalControlFee> builder)
        {
            builder.ToTable("HistoricalControlFees");

            builder.HasOne<Project>()
                .WithMany()
                .HasForeignKey(x => x.ProjectId);
        }
    }
}
