/*
 * Re-keys the seeded revision checklist template on CertContext without changing its content. Up
 * removes the eleven section rows with Ids 1 to 11 and the thirty-two task rows with Ids 1 to 32,
 * then inserts the same text and flags under section Ids 61 to 71 and task Ids 183 to 214; Down
 * does the mirror image. Each section Id moves by 60 and each task Id by 182, so section 4 becomes
 * 64 and task 15 becomes 197, and every task's section reference shifts to match. Both methods
 * delete tasks before sections and insert sections before tasks, so no task row points at an
 * absent section key while the steps run. The two methods hold separate literal copies of the
 * data, so a text change made in one block must be repeated in the other for a rollback to restore
 * the same rows.
 */
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace BririNia.Persistence.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(CertContext))]
    [Migration("20260526125552_SyncRevisionChecklistTemplateSeedData")]
    public partial class SyncRevisionChecklistTemplateSeedData : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Tasks go first, one DeleteData call per key, because each task names its parent
            // through RevisionChecklistTemplateSectionId. Removing the sections first would leave
            // tasks referring to missing sections, which fails if the database enforces that
            // reference. Each call matches on the Id column alone, so only the row with that key
            // is removed, whatever its current text.
            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 1);

            // Keys 1 through 32 are removed in ascending order, the same range that Down
            // reinserts. The order among the task deletes has no effect on the result, because
            // none of the task columns shown refers to another task.
            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 2);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 3);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 4);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 5);

            // Key 6 is the last of the six tasks whose old section reference is 1. In the insert
            // below, these six rows return as 183 to 188 under section 61, with Order 1 to 6
            // unchanged.
            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 6);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 7);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 8);

            // Key 9 closes the three tasks of old section 2, which return as 189 to 191 under
            // section 62. The assignee pattern is kept, so the second of them, now 190, still
            // carries AssignedTo "Innehaver", as the old key 8 did.
            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 9);

            // Old section 3 held only this one task, so its replacement 192 sits alone under
            // section 63 with Order 1.
            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 10);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 11);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 12);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 13);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 14);

            // Key 15 is the fifth and last task of old section 4, which holds keys 11 to 15. It
            // returns as task 197 with Order 5 under section 64, traced as 15 plus 182 and 4 plus
            // 60.
            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 15);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 16);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 17);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 18);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 19);

            // Keys 16 to 18 belonged to old section 5 and keys 19 to 20 to old section 6. They
            // come back as 198 to 200 under section 65 and as 201 to 202 under section 66.
            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 20);

            // Key 21 is the single task of old section 7 and reappears as 203 under section 67.
            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 21);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 22);

            // Keys 22 and 23 made up old section 8; their Order values 1 and 2 are reused for
            // tasks 204 and 205 under section 68.
            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 23);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 24);

            // Key 25's description holds \n and \t sequences that lay out a bulleted list. Its
            // replacement, row 207, repeats the same escaped text, so the stored characters are
            // identical.
            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 25);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 26);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 27);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 28);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 29);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 30);

            // Keys 29 to 31 belonged to old section 10 and return as 211 to 213 under section 70,
            // keeping Order 1 to 3.
            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 31);

            // Key 32 is the last task and the only one in old section 11. Once it is gone, none of
            // the thirty-two seeded tasks remain to point at sections 1 to 11, so the section
            // deletes that follow leave no seeded task dangling.
            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 32);

            // Sections are removed only after all their seeded tasks, as keys 1 to 11 in
            // SectionNumber order. This migration rewrites no other table, so any row elsewhere
            // that stores one of these old section or task keys is left as it was.
            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateSections",
                keyColumn: "Id",
                keyValue: 1);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateSections",
                keyColumn: "Id",
                keyValue: 2);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateSections",
                keyColumn: "Id",
                keyValue: 3);

            // The order among the section deletes does not matter, because the only reference
            // column shown on a section points to template 1, not to another section.
            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateSections",
                keyColumn: "Id",
                keyValue: 4);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateSections",
                keyColumn: "Id",
                keyValue: 5);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateSections",
                keyColumn: "Id",
                keyValue: 6);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateSections",
                keyColumn: "Id",
                keyValue: 7);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateSections",
                keyColumn: "Id",
                keyValue: 8);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateSections",
                keyColumn: "Id",
                keyValue: 9);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateSections",
                keyColumn: "Id",
                keyValue: 10);

            // Rows with Ids 61 to 71 or 183 to 214 must not already exist, since InsertData
            // supplies explicit Id values instead of letting the database assign them. An existing
            // row on any of those keys would make the insert fail as a duplicate.
            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateSections",
                keyColumn: "Id",
                keyValue: 11);

            // Sections are inserted before tasks so that each task's
            // RevisionChecklistTemplateSectionId already names an existing row. Every section
            // keeps RevisionChecklistTemplateId 1, IsLocked false and its SectionNumber from 1 to
            // 11; only Id changes, rising by 60. ExternalTitle and ExternalDescription are null
            // for 64 and for 68 to 71, while Title is always set, so those five sections carry no
            // external text at all.
            migrationBuilder.InsertData(
                table: "RevisionChecklistTemplateSections",
                columns: new[] { "Id", "ExternalDescription", "ExternalTitle", "IsLocked", "RevisionChecklistTemplateId", "SectionNumber", "Title" },
                values: new object[,]
                {
                    { 61, "Innledende planlegging og koordinering av 5-års revisjon.", "Oppstart", false, 1, 1, "Oppstart" },
                    { 62, "Vurdering av miljøpåvirkning og oppdatering av miljødokumentasjon.", "Miljøvurdering", false, 1, 2, "Miljøvurdering" },
                    { 63, "Vurdering av brannsikkerhet og oppdatering av brannsikkerhetsdokumentasjon.", "Brannvurdering", false, 1, 3, "Brannvurdering" },
                    { 64, null, null, false, 1, 4, "Dokumentgjennomgang" },
                    { 65, "Oppdatering av alle figurer i godkjenningsdokumentene.", "Oppdatering av figurer", false, 1, 5, "Oppdatering av figurer" },
                    { 66, "Gjennomgang av resultater fra overvåkende kontroll og vurdering av justeringer.", "Overvåkende kontroll", false, 1, 6, "Overvåkende kontroll" },
                    { 67, "Verifisering av CE-merking og tilhørende dokumentasjon.", "CE-merking", false, 1, 7, "CE-merking" },
                    { 68, null, null, false, 1, 8, "Oppdatering av godkjenningsdokumenter" },
                    { 69, null, null, false, 1, 9, "Gjennomgang av godkjenningsdokumentene" },
                    { 70, null, null, false, 1, 10, "Ferdigstillelse og oversendelse til SIC for ferdigbehandling og publisering" },
                    { 71, null, null, false, 1, 11, "Arkivering" }
                });

            // Each row is the old task with 182 added to its Id and 60 added to its section
            // reference; for example, old task 1 in section 1 becomes 183 in section 61. Order
            // restarts at 1 within each section rather than running across the template, so a
            // task's position only means something together with its section. DueDaysFromStart and
            // ExternalDescription are null, and IsLocked, ProjectLeaderApproved,
            // QualityAssurerApproved and RequiresDocument are false on every row. Some
            // descriptions use \n and \t for multi-line lists, plus an escaped folder path, and
            // are stored exactly as written.
            migrationBuilder.InsertData(
                table: "RevisionChecklistTemplateTasks",
                columns: new[] { "Id", "AssignedTo", "Description", "DueDaysFromStart", "ExternalDescription", "IsLocked", "Order", "ProjectLeaderApproved", "QualityAssurerApproved", "RequiresDocument", "RevisionChecklistTemplateSectionId" },
                values: new object[,]
                {
                    { 183, "Innehaver", "Skjema for 5-års revisjon", null, null, false, 1, false, false, false, 61 },
                    { 184, "IXVINEX", "Gjennomgang av skjema for 5-års revisjon", null, null, false, 2, false, false, false, 61 },
                    { 185, "IXVINEX", "Informer fagkoordinator og bestem kvalitetssikrer", null, null, false, 3, false, false, false, 61 },
                    { 186, "IXVINEX", "Avklare at prosjektleder og kvalitetssikrer er upartisk med hensyn på produktet og kunden", null, null, false, 4, false, false, false, 61 },
                    { 187, "IXVINEX", "Opprette prosjekt for revisjonen, sende kontrakt om oppdrag til søker", null, null, false, 5, false, false, false, 61 },
                    { 188, "IXVINEX", "Motta signert kontrakt og arkiver", null, null, false, 6, false, false, false, 61 },
                    { 189, "IXVINEX", "Innhente egendeklarering miljø", null, null, false, 1, false, false, false, 62 },
                    { 190, "Innehaver", "Sende inn egendeklarering miljø", null, null, false, 2, false, false, false, 62 },
                    { 191, "IXVINEX", "Gjennomfør miljøvurdering i henhold til veileder (environment@approvals.example)", null, null, false, 3, false, false, false, 62 },
                    { 192, "IXVINEX", "Gjennomfør brannvurdering i henhold til veileder (fire.reviewer@approvals.example)", null, null, false, 1, false, false, false, 63 },
                    { 193, "IXVINEX", "Kontrollere om det er endringer i grunnlaget for godkjenning opp mot gjeldende retningslinjer", null, null, false, 1, false, false, false, 64 },
                    { 194, "IXVINEX", "Avklar, ev. med fagkoordinator, om det er endrede standarder, sjekk http://www.standard.no/ for sjekk om standarden er harmonisert se https://ec.europa.eu/growth/tools-databases/nando/", null, null, false, 2, false, false, false, 64 },
                    { 195, "IXVINEX", "Vurdering opp mot Byggforskserien eller annen ny faglig kunnskap", null, null, false, 3, false, false, false, 64 },
                    { 196, "IXVINEX", "Vurder om grunnlaget for godkjenning fortsatt er gyldig", null, null, false, 4, false, false, false, 64 },
                    { 197, "IXVINEX", "Vurdere om egenskaper som kun er bestemt på grunnlag av typeprøving fortsatt er riktige. Endringer i produkt, endrede prøvemetoder, endrede retningslinjer eller gammel typeprøving (mer enn 10-20 år) gir grunn for å vurdere om deler av typeprøvingen bør gjøres på ny. Påse lik behandling innen produktgruppen.", null, null, false, 5, false, false, false, 64 },
                    { 198, "IXVINEX", "Vurder eksisterende figurer og eventuelt behov for nye figurer", null, null, false, 1, false, false, false, 65 },
                    { 199, "IXVINEX", "Hent inn endringsforslag fra kunde", null, null, false, 2, false, false, false, 65 },
                    { 200, "IXVINEX", "Send tegneoppdrag til drawings@approvals.example eller til personer som er godkjent for å tegne figurer i TG", null, null, false, 3, false, false, false, 65 },
                    { 201, "IXVINEX", "Kontrollere eller få bekreftelse fra prosjektleder om at overvåkende kontroll er gjennomført siste fem år", null, null, false, 1, false, false, false, 66 },
                    { 202, "IXVINEX", "Vurdere om omfang av årlig stikkprøvekontroll er riktig og om kostander for overvåkende kontroll bør endres utover det som følges av den årlige kostnadsendringen", null, null, false, 2, false, false, false, 66 },
                    { 203, "IXVINEX", "Kontrollere CE-merking der det er krav om det. Kontrollere ytelsene i DoP opp mot TG", null, null, false, 1, false, false, false, 67 },
                    { 204, "IXVINEX", "Legge godkjenningsdokument, kontrakt og kontrollbeskrivelse inn i ny mal", null, null, false, 1, false, false, false, 68 },
                    { 205, "IXVINEX", "Oppdatere evalueringsrapport, eventuelt lage ny evalueringsrapport dersom den ikke foreligger", null, null, false, 2, false, false, false, 68 },
                    { 206, "IXVINEX", "Utkast til godkjenningsdokument sendes for kontroll til:\n-\tFagkoordinator\n-\tFagperson brann\n-\tEventuell annen fagperson", null, null, false, 1, false, false, false, 69 },
                    { 207, "IXVINEX", "Utkast til kontrollbeskrivelse sendes for kontroll:\n-\tPL for overvåkende kontroll\n-\tPL vurderer selv om det er behov for kontroll eller bistand fra inspeksjonsleder eller godkjenningsleder", null, null, false, 2, false, false, false, 69 },
                    { 208, "IXVINEX", "Kvalitetssikre revidert godkjenningsdokument, kontrollbeskrivelse og evalueringsrapport", null, null, false, 3, false, false, false, 69 },
                    { 209, "IXVINEX", "PL vurderer om utkast til godkjenningsdokument og kontrollbeskrivelse skal sendes til søker for gjennomgang. Dokumentene sendes normalt i pdf-format.", null, null, false, 4, false, false, false, 69 },
                    { 210, "IXVINEX", "Kvalitetssikre kommentarer og endringene etter kontroll", null, null, false, 5, false, false, false, 69 },
                    { 211, "IXVINEX", "Godkjenningsdokument, kontrollbeskrivelse og kontrakt sendes til søker for gjennomgang. Dokumentene sendes normalt i pdf-format.", null, null, false, 1, false, false, false, 70 },
                    { 212, "IXVINEX", "Godkjenningsdokument, kontrollbeskrivelse og kontrakt sendes til certification@approvals.example", null, null, false, 2, false, false, false, 70 },
                    { 213, "IXVINEX", "Oppdater grunnlagsdokumenter i mappe\nI:\\organisasjon\\IXVINEX Teknisk Godkjenning\\«XXXX prosjektnavn»\\Gjeldende grunnlagsrapporter", null, null, false, 3, false, false, false, 70 },
                    { 214, "IXVINEX", "Grunnlag for godkjenningen og viktig korrespondanse i godkjenningsprosjektet oversendes med e-post til arkivet records@approvals.example\nEvalueringsrapport TG, evalueringsrapport miljø og evalueringsrapport brann skal ikke arkiveres av prosjektleder", null, null, false, 1, false, false, false, 71 }
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down undoes Up in the same child-first order: tasks 183 to 214 go before sections 61
            // to 71, because each task names its section through
            // RevisionChecklistTemplateSectionId.
            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 183);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 184);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 185);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 186);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 187);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 188);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 189);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 190);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 191);

            // Task 192 is the single task of section 63. Subtracting 182 gives old key 10, which
            // the insert at the end of Down restores under section 3.
            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 192);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 193);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 194);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 195);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 196);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 197);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 198);

            // Keys 183 to 214 are contiguous, so each delete here pairs with exactly one insert
            // below. For example, 199 minus 182 is 17, the second task of old section 5.
            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 199);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 200);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 201);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 202);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 203);

            // Tasks 204 and 205 form section 68 and return as 22 and 23 in section 8, keeping
            // Order 1 and 2.
            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 204);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 205);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 206);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 207);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 208);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 209);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 210);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 211);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 212);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 213);

            // Task 214 is the last task and the only one in section 71. After it is deleted, none
            // of the seeded tasks reference sections 61 to 71.
            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 214);

            // With their tasks gone, the eleven new sections are removed. As in Up, rows in other
            // tables that hold these keys are not touched.
            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateSections",
                keyColumn: "Id",
                keyValue: 61);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateSections",
                keyColumn: "Id",
                keyValue: 62);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateSections",
                keyColumn: "Id",
                keyValue: 63);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateSections",
                keyColumn: "Id",
                keyValue: 64);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateSections",
                keyColumn: "Id",
                keyValue: 65);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateSections",
                keyColumn: "Id",
                keyValue: 66);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateSections",
                keyColumn: "Id",
                keyValue: 67);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateSections",
                keyColumn: "Id",
                keyValue: 68);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateSections",
                keyColumn: "Id",
                keyValue: 69);

            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateSections",
                keyColumn: "Id",
                keyValue: 70);

            // After the last section delete, Down rebuilds the earlier key layout. Its inserts
            // supply explicit Ids 1 to 11 and 1 to 32, so they succeed only if no rows with those
            // Ids were added while the newer keys were in place.
            migrationBuilder.DeleteData(
                table: "RevisionChecklistTemplateSections",
                keyColumn: "Id",
                keyValue: 71);

            // Sections again come first so that the tasks can name them. The values match Up's
            // section insert field for field except Id, which drops by 60, so rolling back
            // restores the same titles, numbers and null external fields under the lower keys.
            migrationBuilder.InsertData(
                table: "RevisionChecklistTemplateSections",
                columns: new[] { "Id", "ExternalDescription", "ExternalTitle", "IsLocked", "RevisionChecklistTemplateId", "SectionNumber", "Title" },
                values: new object[,]
                {
                    { 1, "Innledende planlegging og koordinering av 5-års revisjon.", "Oppstart", false, 1, 1, "Oppstart" },
                    { 2, "Vurdering av miljøpåvirkning og oppdatering av miljødokumentasjon.", "Miljøvurdering", false, 1, 2, "Miljøvurdering" },
                    { 3, "Vurdering av brannsikkerhet og oppdatering av brannsikkerhetsdokumentasjon.", "Brannvurdering", false, 1, 3, "Brannvurdering" },
                    { 4, null, null, false, 1, 4, "Dokumentgjennomgang" },
                    { 5, "Oppdatering av alle figurer i godkjenningsdokumentene.", "Oppdatering av figurer", false, 1, 5, "Oppdatering av figurer" },
                    { 6, "Gjennomgang av resultater fra overvåkende kontroll og vurdering av justeringer.", "Overvåkende kontroll", false, 1, 6, "Overvåkende kontroll" },
                    { 7, "Verifisering av CE-merking og tilhørende dokumentasjon.", "CE-merking", false, 1, 7, "CE-merking" },
                    { 8, null, null, false, 1, 8, "Oppdatering av godkjenningsdokumenter" },
                    { 9, null, null, false, 1, 9, "Gjennomgang av godkjenningsdokumentene" },
                    { 10, null, null, false, 1, 10, "Ferdigstillelse og oversendelse til SIC for ferdigbehandling og publisering" },
                    { 11, null, null, false, 1, 11, "Arkivering" }
                });

            // The tasks return under Ids 1 to 32 with section references 1 to 11. Each is Up's row
            // with 182 taken off its Id and 60 off its section; for example, 197 in section 64
            // returns as 15 in section 4. This text is a separate literal copy, so it stays equal
            // to Up's only while both blocks are edited together.
            migrationBuilder.InsertData(
                table: "RevisionChecklistTemplateTasks",
                columns: new[] { "Id", "AssignedTo", "Description", "DueDaysFromStart", "ExternalDescription", "IsLocked", "Order", "ProjectLeaderApproved", "QualityAssurerApproved", "RequiresDocument", "RevisionChecklistTemplateSectionId" },
                values: new object[,]
                {
                    { 1, "Innehaver", "Skjema for 5-års revisjon", null, null, false, 1, false, false, false, 1 },
                    { 2, "IXVINEX", "Gjennomgang av skjema for 5-års revisjon", null, null, false, 2, false, false, false, 1 },
                    { 3, "IXVINEX", "Informer fagkoordinator og bestem kvalitetssikrer", null, null, false, 3, false, false, false, 1 },
                    { 4, "IXVINEX", "Avklare at prosjektleder og kvalitetssikrer er upartisk med hensyn på produktet og kunden", null, null, false, 4, false, false, false, 1 },
                    { 5, "IXVINEX", "Opprette prosjekt for revisjonen, sende kontrakt om oppdrag til søker", null, null, false, 5, false, false, false, 1 },
                    { 6, "IXVINEX", "Motta signert kontrakt og arkiver", null, null, false, 6, false, false, false, 1 },
                    { 7, "IXVINEX", "Innhente egendeklarering miljø", null, null, false, 1, false, false, false, 2 },
                    { 8, "Innehaver", "Sende inn egendeklarering miljø", null, null, false, 2, false, false, false, 2 },
                    { 9, "IXVINEX", "Gjennomfør miljøvurdering i henhold til veileder (environment@approvals.example)", null, null, false, 3, false, false, false, 2 },
                    { 10, "IXVINEX", "Gjennomfør brannvurdering i henhold til veileder (fire.reviewer@approvals.example)", null, null, false, 1, false, false, false, 3 },
                    { 11, "IXVINEX", "Kontrollere om det er endringer i grunnlaget for godkjenning opp mot gjeldende retningslinjer", null, null, false, 1, false, false, false, 4 },
                    { 12, "IXVINEX", "Avklar, ev. med fagkoordinator, om det er endrede standarder, sjekk http://www.standard.no/ for sjekk om standarden er harmonisert se https://ec.europa.eu/growth/tools-databases/nando/", null, null, false, 2, false, false, false, 4 },
                    { 13, "IXVINEX", "Vurdering opp mot Byggforskserien eller annen ny faglig kunnskap", null, null, false, 3, false, false, false, 4 },
                    { 14, "IXVINEX", "Vurder om grunnlaget for godkjenning fortsatt er gyldig", null, null, false, 4, false, false, false, 4 },
                    { 15, "IXVINEX", "Vurdere om egenskaper som kun er bestemt på grunnlag av typeprøving fortsatt er riktige. Endringer i produkt, endrede prøvemetoder, endrede retningslinjer eller gammel typeprøving (mer enn 10-20 år) gir grunn for å vurdere om deler av typeprøvingen bør gjøres på ny. Påse lik behandling innen produktgruppen.", null, null, false, 5, false, false, false, 4 },
                    { 16, "IXVINEX", "Vurder eksisterende figurer og eventuelt behov for nye figurer", null, null, false, 1, false, false, false, 5 },
                    { 17, "IXVINEX", "Hent inn endringsforslag fra kunde", null, null, false, 2, false, false, false, 5 },
                    { 18, "IXVINEX", "Send tegneoppdrag til drawings@approvals.example eller til personer som er godkjent for å tegne figurer i TG", null, null, false, 3, false, false, false, 5 },
                    { 19, "IXVINEX", "Kontrollere eller få bekreftelse fra prosjektleder om at overvåkende kontroll er gjennomført siste fem år", null, null, false, 1, false, false, false, 6 },
                    { 20, "IXVINEX", "Vurdere om omfang av årlig stikkprøvekontroll er riktig og om kostander for overvåkende kontroll bør endres utover det som følges av den årlige kostnadsendringen", null, null, false, 2, false, false, false, 6 },
                    { 21, "IXVINEX", "Kontrollere CE-merking der det er krav om det. Kontrollere ytelsene i DoP opp mot TG", null, null, false, 1, false, false, false, 7 },
                    { 22, "IXVINEX", "Legge godkjenningsdokument, kontrakt og kontrollbeskrivelse inn i ny mal", null, null, false, 1, false, false, false, 8 },
                    { 23, "IXVINEX", "Oppdatere evalueringsrapport, eventuelt lage ny evalueringsrapport dersom den ikke foreligger", null, null, false, 2, false, false, false, 8 },
                    { 24, "IXVINEX", "Utkast til godkjenningsdokument sendes for kontroll til:\n-\tFagkoordinator\n-\tFagperson brann\n-\tEventuell annen fagperson", null, null, false, 1, false, false, false, 9 },
                    { 25, "IXVINEX", "Utkast til kontrollbeskrivelse sendes for kontroll:\n-\tPL for overvåkende kontroll\n-\tPL vurderer selv om det er behov for kontroll eller bistand fra inspeksjonsleder eller godkjenningsleder", null, null, false, 2, false, false, false, 9 },
                    { 26, "IXVINEX", "Kvalitetssikre revidert godkjenningsdokument, kontrollbeskrivelse og evalueringsrapport", null, null, false, 3, false, false, false, 9 },
                    { 27, "IXVINEX", "PL vurderer om utkast til godkjenningsdokument og kontrollbeskrivelse skal sendes til søker for gjennomgang. Dokumentene sendes normalt i pdf-format.", null, null, false, 4, false, false, false, 9 },
                    { 28, "IXVINEX", "Kvalitetssikre kommentarer og endringene etter kontroll", null, null, false, 5, false, false, false, 9 },
                    { 29, "IXVINEX", "Godkjenningsdokument, kontrollbeskrivelse og kontrakt sendes til søker for gjennomgang. Dokumentene sendes normalt i pdf-format.", null, null, false, 1, false, false, false, 10 },
                    { 30, "IXVINEX", "Godkjenningsdokument, kontrollbeskrivelse og kontrakt sendes til certification@approvals.example", null, null, false, 2, false, false, false, 10 },
                    { 31, "IXVINEX", "Oppdater grunnlagsdokumenter i mappe\nI:\\organisasjon\\IXVINEX Teknisk Godkjenning\\«XXXX prosjektnavn»\\Gjeldende grunnlagsrapporter", null, null, false, 3, false, false, false, 10 },
                    { 32, "IXVINEX", "Grunnlag for godkjenningen og viktig korrespondanse i godkjenningsprosjektet oversendes med e-post til arkivet records@approvals.example\nEvalueringsrapport TG, evalueringsrapport miljø og evalueringsrapport brann skal ikke arkiveres av prosjektleder", null, null, false, 1, false, false, false, 11 }
                });
        }
    }
}
