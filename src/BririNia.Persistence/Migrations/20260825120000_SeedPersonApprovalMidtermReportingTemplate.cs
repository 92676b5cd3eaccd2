/*
 * Adds one row to the EmailTemplateMappings table when the migration is applied and removes it by
 * its Key when rolled back. The row maps a template key to a display name, external template and
 * version ids, and a subject line.
 */
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace BririNia.Persistence.Migrations
{
    [DbContext(typeof(CertContext))]
    [Migration("20260825120000_SeedPersonApprovalMidtermReportingTemplate")]
    public partial class SeedPersonApprovalMidtermReportingTemplate : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The Subject contains a {0} composite-format slot, which is filled when the text is
            // formatted with an argument.
            migrationBuilder.InsertData(
                table: "EmailTemplateMappings",
                columns: new[] { "Id", "Key", "DisplayName", "SendgridTemplateId", "SendgridVersionId", "Subject" },
                values: new object[] { 22, "PersonApprovalMidtermReporting", "Person Approval - Midterm reporting", "d-00000000000000000000000000000000", "00000000-0000-0000-0000-000000000000", "Personsertifikat {0} - Midtveisrapportering av aktiviteter" });
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rows are matched by Key rather than by the Id of 22, so every row with this Key is
            // deleted, not only the one Up inserted.
            migrationBuilder.DeleteData(
                table: "EmailTemplateMappings",
                keyColumn: "Key",
                keyValue: "PersonApprovalMidtermReporting");
        }
    }
}
