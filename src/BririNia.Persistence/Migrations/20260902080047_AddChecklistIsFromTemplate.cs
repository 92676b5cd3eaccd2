/*
 * Adds a required IsFromTemplate flag to checklist tasks and sections, then backfills it by
 * matching existing rows against the template tables. Sections match on title alone. Tasks match
 * on their own description plus their parent section's title, so the task update does not depend
 * on the section flags set just before it. Down removes both columns.
 */
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace BririNia.Persistence.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(CertContext))]
    [Migration("20260902080047_AddChecklistIsFromTemplate")]
    public partial class AddChecklistIsFromTemplate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The false default fills every existing row, so each backfill's IsFromTemplate = 0
            // filter starts out covering all rows.
            migrationBuilder.AddColumn<bool>(
                name: "IsFromTemplate",
                table: "RevisionChecklistTasks",
                type: "bit",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "IsFromTemplate",
                table: "RevisionChecklistSections",
                type: "bit",
                nullable: false,
                defaultValue: false);

            // A section is flagged when any template section has an equal Title, so a renamed
            // section stays at 0.
            migrationBuilder.Sql(
                """
                UPDATE section
                SET IsFromTemplate = 1
                FROM RevisionChecklistSections AS section
                WHERE section.IsFromTemplate = 0
                  AND EXISTS (
                      SELECT 1
                      FROM RevisionChecklistTemplateSections AS templateSection
                      WHERE templateSection.Title = section.Title)
                """);

            // Both conditions must hold within one template section: a task whose description
            // appears only under a template section with a different title stays at 0.
            migrationBuilder.Sql(
                """
                UPDATE task
                SET IsFromTemplate = 1
                FROM RevisionChecklistTasks AS task
                INNER JOIN RevisionChecklistSections AS section
                    ON section.Id = task.SectionId
                WHERE task.IsFromTemplate = 0
                  AND EXISTS (
                      SELECT 1
                      FROM RevisionChecklistTemplateSections AS templateSection
                      INNER JOIN RevisionChecklistTemplateTasks AS templateTask
                          ON templateTask.RevisionChecklistTemplateSectionId = templateSection.Id
                      WHERE templateSection.Title = section.Title
                        AND templateTask.Description = task.Description)
                """);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the columns discards the stored flags; running Up again recomputes them
            // from current titles and descriptions.
            migrationBuilder.DropColumn(
                name: "IsFromTemplate",
                table: "RevisionChecklistTasks");

            migrationBuilder.DropColumn(
                name: "IsFromTemplate",
                table: "RevisionChecklistSections");
        }
    }
}
