/*
 * Adds a required Subject column to the EmailTemplateMappings table, then writes subject text into
 * six existing rows chosen by their Key value. Each stored subject contains a {0} placeholder.
 * Down removes the column, and all subject data goes with it.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using BririNia.Persistence.Model;

#nullable disable

namespace BririNia.Persistence.Migrations
{
    [DbContext(typeof(CertContext))]
    [Migration("20260805125901_EmailTemplatesSubjectPhase2")]
    public partial class EmailTemplatesSubjectPhase2 : Migration
    {
        /// <summary>
        /// The column is added before the updates run, because each UpdateData writes to Subject
        /// and needs that column to exist already.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The empty default lets existing rows meet the NOT NULL rule. Rows whose Key is not
            // one of the six below keep an empty subject.
            migrationBuilder.AddColumn<string>(
                name: "Subject",
                table: "EmailTemplateMappings",
                type: "nvarchar(500)",
                maxLength: 500,
                nullable: false,
                defaultValue: "");

            // Each UpdateData becomes an UPDATE that filters on Key. If no row has this key,
            // nothing changes and no error is raised.
            migrationBuilder.UpdateData(
                table: "EmailTemplateMappings",
                keyColumn: "Key",
                keyValue: "TechnicalApprovalNineMonth",
                column: "Subject",
                value: "Fjordlab Teknisk Godkjenning TG {0} / Fjordlab Technical Approval TG {0}");

            // The reminder and expired subjects are the same text. Only the nine-month subject
            // adds "TG" before the placeholder.
            migrationBuilder.UpdateData(
                table: "EmailTemplateMappings",
                keyColumn: "Key",
                keyValue: "TechnicalApprovalReminder",
                column: "Subject",
                value: "Fjordlab Teknisk Godkjenning {0} / Fjordlab Technical Approval {0}");

            migrationBuilder.UpdateData(
                table: "EmailTemplateMappings",
                keyColumn: "Key",
                keyValue: "TechnicalApprovalExpired",
                column: "Subject",
                value: "Fjordlab Teknisk Godkjenning {0} / Fjordlab Technical Approval {0}");

            // The three person-approval subjects are in Norwegian only, while the
            // technical-approval subjects are bilingual.
            migrationBuilder.UpdateData(
                table: "EmailTemplateMappings",
                keyColumn: "Key",
                keyValue: "PersonApprovalRenewal",
                column: "Subject",
                value: "Personsertifikat {0} - Forespørsel om fornyelse");

            migrationBuilder.UpdateData(
                table: "EmailTemplateMappings",
                keyColumn: "Key",
                keyValue: "PersonApprovalMissingInvoice",
                column: "Subject",
                value: "Personsertifikat {0} - Mangler fakturainfo");

            migrationBuilder.UpdateData(
                table: "EmailTemplateMappings",
                keyColumn: "Key",
                keyValue: "PersonApprovalExpired",
                column: "Subject",
                value: "Personsertifikat {0} - Sertifikatet har utgått");
        }

        /// <summary>
        /// Dropping the column removes every subject value, including ones edited after Up ran, so
        /// the UpdateData steps need no reversal of their own.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "Subject",
                table: "EmailTemplateMappings");
        }
    }
}
