/*
 * Switches the subject of the technical approval reminder and expired email templates between a
 * form with "TG" before each {0} and one without, with Up adding it and Down removing it through
 * one shared UPDATE.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using BririNia.Persistence.Model;
using BririNia.Persistence.Model.Entities;

namespace BririNia.Persistence.Migrations
{
    // Rewrites the technical approval email subjects; only rows still holding the exact known text are changed.
    [DbContext(typeof(CertContext))]
    [Migration("20260825090000_FixTechnicalApprovalSubjectTgPrefix")]
    public partial class FixTechnicalApprovalSubjectTgPrefix : Migration
    {
        /// <summary>
        /// The {0} placeholders are stored literally, because interpolation only expands braces in
        /// the SQL literal and not inside the inserted constants.
        /// </summary>
        private const string WithoutPrefix =
            "IXVINEX Teknisk Godkjenning {0} / IXVINEX Technical Approval {0}";

        private const string WithPrefix =
            "IXVINEX Teknisk Godkjenning TG {0} / IXVINEX Technical Approval TG {0}";

        protected override void Up(MigrationBuilder migrationBuilder)
        {
            Rewrite(migrationBuilder, WithoutPrefix, WithPrefix);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            Rewrite(migrationBuilder, WithPrefix, WithoutPrefix);
        }

        /// <summary>
        /// Both strings are spliced into the SQL as quoted literals, which works because neither
        /// contains a single quote.
        /// </summary>
        private static void Rewrite(MigrationBuilder migrationBuilder, string from, string to)
        {
            // Key is bracketed because it is a reserved word in T-SQL, and matching the current
            // subject makes a rerun change nothing.
            migrationBuilder.Sql(
                $@"UPDATE EmailTemplateMappings
SET Subject = '{to}'
WHERE [Key] IN ('{EmailTemplateMapping.KeyTypes.TechnicalApprovalReminder}', '{EmailTemplateMapping.KeyTypes.TechnicalApprovalExpired}')
  AND Subject = '{from}';");
        }
    }
}
