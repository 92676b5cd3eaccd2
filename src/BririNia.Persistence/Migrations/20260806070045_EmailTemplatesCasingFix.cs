/*
 * Renames two columns of the EmailTemplateMappings table so that only the letter case of their
 * names changes, and reverses those renames on rollback. Up and Down mirror each other, and the
 * attributes bind the migration to CertContext and give it the identifier that orders it among the
 * other migrations.
 */
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace BririNia.Persistence.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(CertContext))]
    [Migration("20260806070045_EmailTemplatesCasingFix")]
    public partial class EmailTemplatesCasingFix : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each new name differs from the old one only in the case of one letter, and a rename
            // changes only the name, not the column's data or type.
            migrationBuilder.RenameColumn(
                name: "SendGridVersionId",
                table: "EmailTemplateMappings",
                newName: "SendgridVersionId");

            migrationBuilder.RenameColumn(
                name: "SendGridTemplateId",
                table: "EmailTemplateMappings",
                newName: "SendgridTemplateId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Each rename here exactly inverts one in Up, so applying Up and then Down restores
            // the earlier column names.
            migrationBuilder.RenameColumn(
                name: "SendgridVersionId",
                table: "EmailTemplateMappings",
                newName: "SendGridVersionId");

            migrationBuilder.RenameColumn(
                name: "SendgridTemplateId",
                table: "EmailTemplateMappings",
                newName: "SendGridTemplateId");
        }
    }
}
