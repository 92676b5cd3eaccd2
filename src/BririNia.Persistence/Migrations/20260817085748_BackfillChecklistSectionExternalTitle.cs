/*
 * Fills blank ExternalTitle values on checklist sections with a trimmed, non-blank ExternalTitle
 * from a template section that has the same Title, picking the lowest template Id when several
 * match, or else with the section's own Title. Down is empty, so rolling back leaves the filled
 * values in place.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace BririNia.Persistence.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(Model.CertContext))]
    [Migration("20260817085748_BackfillChecklistSectionExternalTitle")]
    public partial class BackfillChecklistSectionExternalTitle : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Only sections whose ExternalTitle is null or whitespace and whose Title is not blank
            // are updated. For example, a section titled "Safety" with ExternalTitle "  " and no
            // usable template match gets "Safety".
            migrationBuilder.Sql(
                """
                UPDATE section
                SET ExternalTitle = COALESCE(
                    (
                        SELECT TOP 1 NULLIF(LTRIM(RTRIM(templateSection.ExternalTitle)), '')
                        FROM RevisionChecklistTemplateSections AS templateSection
                        WHERE templateSection.Title = section.Title
                          AND NULLIF(LTRIM(RTRIM(templateSection.ExternalTitle)), '') IS NOT NULL
                        ORDER BY templateSection.Id
                    ),
                    section.Title)
                FROM RevisionChecklistSections AS section
                WHERE NULLIF(LTRIM(RTRIM(section.ExternalTitle)), '') IS NULL
                  AND NULLIF(LTRIM(RTRIM(section.Title)), '') IS NOT NULL
                """,
                suppressTransaction: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
