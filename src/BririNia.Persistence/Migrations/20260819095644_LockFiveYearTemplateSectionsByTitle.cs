/*
 * Locks a fixed set of sections, matched by title, in one named checklist template, then locks
 * existing checklist sections whose titles match a locked template section. The second statement
 * reads the result of the first, so their order matters, and both run inside the migration's
 * transaction.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace BririNia.Persistence.Migrations
{
    [DbContext(typeof(BririNia.Persistence.Model.CertContext))]
    [Migration("20260819095644_LockFiveYearTemplateSectionsByTitle")]
    public partial class LockFiveYearTemplateSectionsByTitle : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Only unlocked rows in the template with this exact name change, so rerunning the
            // statement alters nothing new.
            migrationBuilder.Sql(
                @"UPDATE templateSection
SET IsLocked = 1
FROM RevisionChecklistTemplateSections AS templateSection
INNER JOIN RevisionChecklistTemplates AS template
    ON template.Id = templateSection.RevisionChecklistTemplateId
WHERE templateSection.IsLocked = 0
  AND template.Name = N'Standard 5-års revisjon'
  AND templateSection.Title IN (
      N'Oppstart',
      N'Miljøvurdering',
      N'Brannvurdering',
      N'Dokumentgjennomgang',
      N'Oppdatering av figurer',
      N'Overvåkende kontroll',
      N'CE-merking',
      N'Oppdatering av godkjenningsdokumenter',
      N'Gjennomgang av godkjenningsdokumentene',
      N'Ferdigstillelse og oversendelse til SIC for ferdigbehandling og publisering',
      N'Arkivering')",
                suppressTransaction: false);

            // Matching is by title alone against locked sections of any template, including ones
            // locked before this migration.
            migrationBuilder.Sql(
                @"UPDATE section
SET IsLocked = 1
FROM RevisionChecklistSections AS section
WHERE section.IsLocked = 0
  AND EXISTS (
      SELECT 1
      FROM RevisionChecklistTemplateSections AS templateSection
      WHERE templateSection.IsLocked = 1
        AND templateSection.Title = section.Title)",
                suppressTransaction: false);
        }

        /// <summary>
        /// Left empty, so rolling back keeps every lock that Up set.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
