/*
 * Maps RevisionChecklistTemplateSection for Entity Framework Core and seeds the sections of the
 * template with Id 1. Each section belongs to one template, which exposes them through its
 * Sections collection, and is removed with it. The seed adds eleven rows with Ids 61 to 71 and
 * SectionNumber 1 to 11, all marked IsLocked. Six rows carry an external title and description;
 * the other five have only an internal title. HasData rows live in migrations, so any edit to
 * these values or Ids needs a new migration, and new seeded rows need unused Ids.
 */
using BririNia.Domain.Utility;
using BririNia.Persistence.Model.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BririNia.Persistence.Model.Configurations;

public class RevisionChecklistTemplateSectionConfiguration : IEntityTypeConfiguration<RevisionChecklistTemplateSection>
{
    public void Configure(EntityTypeBuilder<RevisionChecklistTemplateSection> builder)
    {
        // Title is the only required text. The external pair is nullable, as the seeded sections
        // with Ids 64 and 68 to 71 show by leaving them out.
        builder.Property(x => x.Title)
            .IsRequired()
            .HasMaxLength(250);

        // These length caps equal those on RevisionChecklistSection's ExternalTitle and
        // ExternalDescription, so a value that fits here also fits the same-named column of a
        // checklist section.
        builder.Property(x => x.ExternalTitle)
            .HasMaxLength(250);

        builder.Property(x => x.ExternalDescription)
            .HasMaxLength(1000);

        // Unlike the checklist entities, this relationship names the inverse collection, so EF
        // fills the template's Sections when they are loaded and links sections added to it.
        // Cascade means deleting a template deletes its sections, seeded ones included.
        builder.HasOne(x => x.RevisionChecklistTemplate)
            .WithMany(x => x.Sections)
            .HasForeignKey(x => x.RevisionChecklistTemplateId)
            .OnDelete(DeleteBehavior.Cascade)
            .IsRequired();

        // This pair index is not unique: two sections of one template may share a SectionNumber.
        // Uniqueness of the seeded numbers 1 to 11 therefore rests on the data, not on the schema.
        builder.HasIndex(x => new { x.RevisionChecklistTemplateId, x.SectionNumber });

        // Seed standard 5-year revision sections
        builder.HasData(
            new RevisionChecklistTemplateSection
            {
                Id = 61,
                RevisionChecklistTemplateId = 1,
                SectionNumber = 1,
                Title = "Oppstart",
                ExternalTitle = "Oppstart",
                ExternalDescription = "Innledende planlegging og koordinering av 5-års revisjon.",
                IsLocked = true
            },
            new RevisionChecklistTemplateSection
            {
                Id = 62,
                RevisionChecklistTemplateId = 1,
                SectionNumber = 2,
                Title = "Miljøvurdering",
                ExternalTitle = "Miljøvurdering",
                ExternalDescription = "Vurdering av miljøpåvirkning og oppdatering av miljødokumentasjon.",
                IsLocked = true
            },
            new RevisionChecklistTemplateSection
            {
                Id = 63,
                RevisionChecklistTemplateId = 1,
                SectionNumber = 3,
                Title = "Brannvurdering",
                ExternalTitle = "Brannvurdering",
                ExternalDescription = "Vurdering av brannsikkerhet og oppdatering av brannsikkerhetsdokumentasjon.",
                IsLocked = true
            },
            new RevisionChecklistTemplateSection
            {
                Id = 64,
                RevisionChecklistTemplateId = 1,
                SectionNumber = 4,
                Title = "Dokumentgjennomgang",
                IsLocked = true
            },
            new RevisionChecklistTemplateSection
            {
                Id = 65,
                RevisionChecklistTemplateId = 1,
                SectionNumber = 5,
                Title = "Oppdatering av figurer",
                ExternalTitle = "Oppdatering av figurer",
                ExternalDescription = "Oppdatering av alle figurer i godkjenningsdokumentene.",
                IsLocked = true
            },
            new RevisionChecklistTemplateSection
            {
                Id = 66,
                RevisionChecklistTemplateId = 1,
                SectionNumber = 6,
                Title = "Overvåkende kontroll",
                ExternalTitle = "Overvåkende kontroll",
                ExternalDescription = "Gjennomgang av resultater fra overvåkende kontroll og vurdering av justeringer.",
                IsLocked = true
            },
            new RevisionChecklistTemplateSection
            {
                Id = 67,
                RevisionChecklistTemplateId = 1,
                SectionNumber = 7,
                Title = "CE-merking",
                ExternalTitle = "CE-merking",
                ExternalDescription = "Verifisering av CE-merking og tilhørende dokumentasjon.",
                IsLocked = true
            },
            new RevisionChecklistTemplateSection
            {
                Id = 68,
                RevisionChecklistTemplateId = 1,
                SectionNumber = 8,
                Title = "Oppdatering av godkjenningsdokumenter",
                IsLocked = true
            },
            new RevisionChecklistTemplateSection
            {
                Id = 69,
                RevisionChecklistTemplateId = 1,
                SectionNumber = 9,
                Title = "Gjennomgang av godkjenningsdokumentene",
                IsLocked = true
            },
            new RevisionChecklistTemplateSection
            {
                Id = 70,
                RevisionChecklistTemplateId = 1,
                SectionNumber = 10,
                Title = "Ferdigstillelse og oversendelse til SIC for ferdigbehandling og publisering",
                IsLocked = true
            },
            new RevisionChecklistTemplateSection
            {
                Id = 71,
                RevisionChecklistTemplateId = 1,
                SectionNumber = 11,
                Title = "Arkivering",
                IsLocked = true
            }
        );
    }
}
