/*
 * Maps SearchWord for Entity Framework Core, making SingleWord a required column of at most 500
 * characters.
 */
using BririNia.Persistence.Model.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BririNia.Persistence.Model.Configurations
{
    public class SearchWordConfiguration : IEntityTypeConfiguration<SearchWord>
    {
        public void Configure(EntityTypeBuilder<SearchWord> builder)
        {
            builder.Property(x => x.SingleWord).HasMaxLength(500);
            // A second Property call adds to the settings from the first.
            builder.Property(x => x.SingleWord).IsRequired();
        }
    }

}
