/*
 * Maps checklist template tasks, which are the ordered items inside each template section, and
 * seeds a fixed set of 32 of them. Columns get length caps, every task must belong to a section,
 * and deleting a section deletes its tasks. An index over section and Order suits reading a
 * section's tasks in sequence. The seed rows reach the database through HasData in migrations, so
 * the stored template follows whatever rows this method lists when a migration is generated.
 */
using BririNia.Persistence.Model.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BririNia.Persistence.Model.Configurations;

public class RevisionChecklistTemplateTaskConfiguration : IEntityTypeConfiguration<RevisionChecklistTemplateTask>
{
    /// <summary>
    /// When applied to the model builder, the seed rows below become part of the model that
    /// migrations are compared against; they are not inserted at application startup.
    /// </summary>
    public void Configure(EntityTypeBuilder<RevisionChecklistTemplateTask> builder)
    {
        // Description is required and capped at 500 characters, and every seeded description must
        // fit that cap, including the long one on the type-testing task, because the column is
        // created with that length.
        builder.Property(x => x.Description).IsRequired().HasMaxLength(500);
        // ExternalDescription has no IsRequired, and none of the seed rows set it, so seeded tasks
        // start with it unset.
        builder.Property(x => x.ExternalDescription).HasMaxLength(500);
        // AssignedTo is a free-text label capped at 200 characters. The seed rows use only
        // "IXVINEX" and "Innehaver", and nothing here ties the label to an employee row.
        builder.Property(x => x.AssignedTo).HasMaxLength(200);

        // The section navigation is paired with the section's Tasks collection, so EF sets the
        // foreign key when a task is added to that collection. IsRequired makes
        // RevisionChecklistTemplateSectionId a mandatory column. Cascade means deleting a section
        // deletes its tasks in the database. Seeded tasks point at sections 61 to 71, and each of
        // those sections must exist for the seed inserts to succeed.
        builder.HasOne(x => x.RevisionChecklistTemplateSection)
            .WithMany(s => s.Tasks)
            .IsRequired()
            .HasForeignKey(x => x.RevisionChecklistTemplateSectionId)
            .OnDelete(DeleteBehavior.Cascade);

        // The index is not unique, so two tasks in one section may share an Order value, and
        // sorting by Order alone then leaves their relative order undefined. The seed numbers
        // Order from 1 within each section, not across the whole table.
        builder.HasIndex(x => new { x.RevisionChecklistTemplateSectionId, x.Order });
        // Seeds 32 tasks with explicit, consecutive Ids 183 to 214 across sections 61 to 71, for
        // example six in section 61 and one each in sections 63, 67 and 71. HasData needs the Id
        // on every row. Editing, adding or removing a row here makes the next migration emit the
        // matching update, insert or delete, and a reused Id would collide with an existing seeded
        // task. Only the two tasks assigned to "Innehaver" set IsInternal to false; the rest keep
        // its default. Every row sets RequiresDocument to false. Several descriptions contain
        // newline and tab characters that display code must preserve.
        builder.HasData(
            // 5 års revisjon (Section 61)
            new RevisionChecklistTemplateTask { Id = 183, RevisionChecklistTemplateSectionId = 61, Description = "Skjema for 5-års revisjon", AssignedTo = "Innehaver", IsInternal = false, Order = 1, RequiresDocument = false },
            new RevisionChecklistTemplateTask { Id = 184, RevisionChecklistTemplateSectionId = 61, Description = "Gjennomgang av skjema for 5-års revisjon", AssignedTo = "IXVINEX", Order = 2, RequiresDocument = false },
            new RevisionChecklistTemplateTask { Id = 185, RevisionChecklistTemplateSectionId = 61, Description = "Informer fagkoordinator og bestem kvalitetssikrer", AssignedTo = "IXVINEX", Order = 3, RequiresDocument = false },
            new RevisionChecklistTemplateTask { Id = 186, RevisionChecklistTemplateSectionId = 61, Description = "Avklare at prosjektleder og kvalitetssikrer er upartisk med hensyn på produktet og kunden", AssignedTo = "IXVINEX", Order = 4, RequiresDocument = false },
            new RevisionChecklistTemplateTask { Id = 187, RevisionChecklistTemplateSectionId = 61, Description = "Opprette prosjekt for revisjonen, sende kontrakt om oppdrag til søker", AssignedTo = "IXVINEX", Order = 5, RequiresDocument = false },
            new RevisionChecklistTemplateTask { Id = 188, RevisionChecklistTemplateSectionId = 61, Description = "Motta signert kontrakt og arkiver", AssignedTo = "IXVINEX", Order = 6, RequiresDocument = false },

            // Miljøvurdering (Section 62)
            new RevisionChecklistTemplateTask { Id = 189, RevisionChecklistTemplateSectionId = 62, Description = "Innhente egendeklarering miljø", AssignedTo = "IXVINEX", Order = 1, RequiresDocument = false },
            new RevisionChecklistTemplateTask { Id = 190, RevisionChecklistTemplateSectionId = 62, Description = "Sende inn egendeklarering miljø", AssignedTo = "Innehaver", IsInternal = false, Order = 2, RequiresDocument = false },
            new RevisionChecklistTemplateTask { Id = 191, RevisionChecklistTemplateSectionId = 62, Description = "Gjennomfør miljøvurdering i henhold til veileder (miljo@org.example)", AssignedTo = "IXVINEX", Order = 3, RequiresDocument = false },

            // Brannvurdering (Section 63)
            new RevisionChecklistTemplateTask { Id = 192, RevisionChecklistTemplateSectionId = 63, Description = "Gjennomfør brannvurdering i henhold til veileder (brann.veileder@org.example)", AssignedTo = "IXVINEX", Order = 1, RequiresDocument = false },

            // Tekniske vurderinger (Section 64)
            new RevisionChecklistTemplateTask { Id = 193, RevisionChecklistTemplateSectionId = 64, Description = "Kontrollere om det er endringer i grunnlaget for godkjenning opp mot gjeldende retningslinjer", AssignedTo = "IXVINEX", Order = 1, RequiresDocument = false },
            new RevisionChecklistTemplateTask { Id = 194, RevisionChecklistTemplateSectionId = 64, Description = "Avklar, ev. med fagkoordinator, om det er endrede standarder, sjekk http://www.standard.no/ for sjekk om standarden er harmonisert se https://ec.europa.eu/growth/tools-databases/nando/", AssignedTo = "IXVINEX", Order = 2, RequiresDocument = false },
            new RevisionChecklistTemplateTask { Id = 195, RevisionChecklistTemplateSectionId = 64, Description = "Vurdering opp mot Byggforskserien eller annen ny faglig kunnskap", AssignedTo = "IXVINEX", Order = 3, RequiresDocument = false },
            new RevisionChecklistTemplateTask { Id = 196, RevisionChecklistTemplateSectionId = 64, Description = "Vurder om grunnlaget for godkjenning fortsatt er gyldig", AssignedTo = "IXVINEX", Order = 4, RequiresDocument = false },
            new RevisionChecklistTemplateTask { Id = 197, RevisionChecklistTemplateSectionId = 64, Description = "Vurdere om egenskaper som kun er bestemt på grunnlag av typeprøving fortsatt er riktige. Endringer i produkt, endrede prøvemetoder, endrede retningslinjer eller gammel typeprøving (mer enn 10-20 år) gir grunn for å vurdere om deler av typeprøvingen bør gjøres på ny. Påse lik behandling innen produktgruppen.", AssignedTo = "IXVINEX", Order = 5, RequiresDocument = false },

            // TG figurer (Section 65)
            new RevisionChecklistTemplateTask { Id = 198, RevisionChecklistTemplateSectionId = 65, Description = "Vurder eksisterende figurer og eventuelt behov for nye figurer", AssignedTo = "IXVINEX", Order = 1, RequiresDocument = false },
            new RevisionChecklistTemplateTask { Id = 199, RevisionChecklistTemplateSectionId = 65, Description = "Hent inn endringsforslag fra kunde", AssignedTo = "IXVINEX", Order = 2, RequiresDocument = false },
            new RevisionChecklistTemplateTask { Id = 200, RevisionChecklistTemplateSectionId = 65, Description = "Send tegneoppdrag til tegning@org.example eller til personer som er godkjent for å tegne figurer i TG", AssignedTo = "IXVINEX", Order = 3, RequiresDocument = false },

            // Overvåkende kontroll (Section 66)
            new RevisionChecklistTemplateTask { Id = 201, RevisionChecklistTemplateSectionId = 66, Description = "Kontrollere eller få bekreftelse fra prosjektleder om at overvåkende kontroll er gjennomført siste fem år", AssignedTo = "IXVINEX", Order = 1, RequiresDocument = false },
            new RevisionChecklistTemplateTask { Id = 202, RevisionChecklistTemplateSectionId = 66, Description = "Vurdere om omfang av årlig stikkprøvekontroll er riktig og om kostander for overvåkende kontroll bør endres utover det som følges av den årlige kostnadsendringen", AssignedTo = "IXVINEX", Order = 2, RequiresDocument = false },

            // CE-merking (Section 67)
            new RevisionChecklistTemplateTask { Id = 203, RevisionChecklistTemplateSectionId = 67, Description = "Kontrollere CE-merking der det er krav om det. Kontrollere ytelsene i DoP opp mot TG", AssignedTo = "IXVINEX", Order = 1, RequiresDocument = false },

            // Redaktoriell revisjon (Section 68)
            new RevisionChecklistTemplateTask { Id = 204, RevisionChecklistTemplateSectionId = 68, Description = "Legge godkjenningsdokument, kontrakt og kontrollbeskrivelse inn i ny mal", AssignedTo = "IXVINEX", Order = 1, RequiresDocument = false },
            new RevisionChecklistTemplateTask { Id = 205, RevisionChecklistTemplateSectionId = 68, Description = "Oppdatere evalueringsrapport, eventuelt lage ny evalueringsrapport dersom den ikke foreligger", AssignedTo = "IXVINEX", Order = 2, RequiresDocument = false },

            // Intern kontroll av utkast (Section 69)
            new RevisionChecklistTemplateTask { Id = 206, RevisionChecklistTemplateSectionId = 69, Description = "Utkast til godkjenningsdokument sendes for kontroll til:\n-\tFagkoordinator\n-\tFagperson brann\n-\tEventuell annen fagperson", AssignedTo = "IXVINEX", Order = 1, RequiresDocument = false },
            new RevisionChecklistTemplateTask { Id = 207, RevisionChecklistTemplateSectionId = 69, Description = "Utkast til kontrollbeskrivelse sendes for kontroll:\n-\tPL for overvåkende kontroll\n-\tPL vurderer selv om det er behov for kontroll eller bistand fra inspeksjonsleder eller godkjenningsleder", AssignedTo = "IXVINEX", Order = 2, RequiresDocument = false },
            new RevisionChecklistTemplateTask { Id = 208, RevisionChecklistTemplateSectionId = 69, Description = "Kvalitetssikre revidert godkjenningsdokument, kontrollbeskrivelse og evalueringsrapport", AssignedTo = "IXVINEX", Order = 3, RequiresDocument = false },
            new RevisionChecklistTemplateTask { Id = 209, RevisionChecklistTemplateSectionId = 69, Description = "PL vurderer om utkast til godkjenningsdokument og kontrollbeskrivelse skal sendes til søker for gjennomgang. Dokumentene sendes normalt i pdf-format.", AssignedTo = "IXVINEX", Order = 4, RequiresDocument = false },
            new RevisionChecklistTemplateTask { Id = 210, RevisionChecklistTemplateSectionId = 69, Description = "Kvalitetssikre kommentarer og endringene etter kontroll", AssignedTo = "IXVINEX", Order = 5, RequiresDocument = false },

            // Utsende til kunde (Section 70)
            new RevisionChecklistTemplateTask { Id = 211, RevisionChecklistTemplateSectionId = 70, Description = "Godkjenningsdokument, kontrollbeskrivelse og kontrakt sendes til søker for gjennomgang. Dokumentene sendes normalt i pdf-format.", AssignedTo = "IXVINEX", Order = 1, RequiresDocument = false },
            new RevisionChecklistTemplateTask { Id = 212, RevisionChecklistTemplateSectionId = 70, Description = "Godkjenningsdokument, kontrollbeskrivelse og kontrakt sendes til tg@org.example", AssignedTo = "IXVINEX", Order = 2, RequiresDocument = false },
            new RevisionChecklistTemplateTask { Id = 213, RevisionChecklistTemplateSectionId = 70, Description = "Oppdater grunnlagsdokumenter i mappe\nI:\\organisasjon\\IXVINEX Teknisk Godkjenning\\«XXXX prosjektnavn»\\Gjeldende grunnlagsrapporter", AssignedTo = "IXVINEX", Order = 3, RequiresDocument = false },

            // Sluttføring og arkivering (Section 71)
            new RevisionChecklistTemplateTask { Id = 214, RevisionChecklistTemplateSectionId = 71, Description = "Grunnlag for godkjenningen og viktig korrespondanse i godkjenningsprosjektet oversendes med e-post til arkivet arkiv@org.example\nEvalueringsrapport TG, evalueringsrapport miljø og evalueringsrapport brann skal ikke arkiveres av prosjektleder", AssignedTo = "IXVINEX", Order = 1, RequiresDocument = false }

        );
    }
}
