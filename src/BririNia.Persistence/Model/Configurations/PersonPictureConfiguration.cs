/*
 * Stores a person's picture, with the person id, picture data and format all required, and links
 * each picture to one person.
 */
using BririNia.Domain.Model;
using BririNia.Persistence.Model.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BririNia.Persistence.Model.Configurations;

public class PersonPictureConfiguration : IEntityTypeConfiguration<PersonPicture>
{
    public void Configure(EntityTypeBuilder<PersonPicture> builder)
    {
        builder.Property(x => x.PersonId).IsRequired();
        builder.Property(x => x.Picture).IsRequired();
        builder.Property(x => x.PictureFormat).IsRequired();

        // Nothing here makes PersonId unique, so a person may have several picture rows.
        builder.HasOne(x => x.Person)
              .WithMany()
              .HasForeignKey(x => x.PersonId)
              .IsRequired();
    }
}
