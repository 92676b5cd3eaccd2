/*
 * Sets column limits for stored documents and their languages, and makes each document point to
 * exactly one language.
 */
using BririNia.Domain.Model;
using BririNia.Persistence.Model.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BririNia.Persistence.Model.Configurations
{
    public class DocumentConfiguration : IEntityTypeConfiguration<Document>
    {
        public void Configure(EntityTypeBuilder<Document> builder)
        {
            builder
                .Property(x => x.FileName)
                .HasMaxLength(250);

            builder.Property(x => x.Description)
                .HasMaxLength(250);

            builder.Property(x => x.FileType)
                .HasMaxLength(50);

            // StorageKey has the widest limit here, and the database rejects values over 500
            // characters.
            builder.Property(x => x.StorageKey)
                .HasMaxLength(500);

            // A document cannot be saved unless its LanguageId matches an existing language.
            builder.HasOne(a => a.Language)
                .WithMany()
                .IsRequired(true)
                .HasForeignKey(a => a.LanguageId);
        }
    }

    public class DocumentLanguageConfiguration : IEntityTypeConfiguration<DocumentLanguage>
    {
        public void Configure(EntityTypeBuilder<DocumentLanguage> builder)
        {
            // Only Name is marked required here. Suffix and Code keep whatever requiredness their
            // property types give them.
            builder.Property(x => x.Name)
                .IsRequired()
                .HasMaxLength(50);

            builder.Property(x => x.Suffix)
                .HasMaxLength(5);

            builder.Property(x => x.Code)
                .HasMaxLength(10);
        }
    }
}
