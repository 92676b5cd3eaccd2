/*
 * Registers an EF Core migration for CertContext whose Up copies each section's internal title
 * over the 'Section' placeholder with one raw SQL UPDATE, and whose Down puts the placeholder
 * back.
 */
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace BririNia.Persistence.Migrations
{
    /// <summary>
    /// Backfills <c>ChecklistSectionTitles.ExternalTitle</c> from <c>InternalTitle</c>
    /// for rows still carrying the <c>'Section'</c> placeholder.
    /// </summary>
    [DbContext(typeof(CertContext))]
    [Migration("20260817085748_BackfillChecklistSectionExternalTitle")]
    public partial class BackfillChecklistSectionExternalTitle : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // For example, a row with InternalTitle 'Safety' and ExternalTitle 'Section' ends with
            // ExternalTitle 'Safety'; other rows stay as they are.
            migrationBuilder.Sql(
                "UPDATE [ChecklistSectionTitles] " +
                "SET [ExternalTitle] = [InternalTitle] " +
                "WHERE [ExternalTitle] = 'Section';");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rows are chosen by title equality, so any row whose two titles match gets 'Section',
            // whether or not Up changed it.
            migrationBuilder.Sql(
                "UPDATE [ChecklistSectionTitles] " +
                "SET [ExternalTitle] = 'Section' " +
                "WHERE [ExternalTitle] = [InternalTitle];");
        }
    }
}
