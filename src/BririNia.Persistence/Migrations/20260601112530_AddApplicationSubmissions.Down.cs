/*
 * Drops three tables when this migration is reverted, removing attachments and counters before the
 * submissions table.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using BririNia.Persistence.Model;

#nullable disable

namespace BririNia.Persistence.Migrations;

public partial class AddApplicationSubmissions : Migration
{
    /// <summary>
    /// Entity Framework Core runs this when the database is rolled back past this migration; the
    /// drops run in the order written.
    /// </summary>
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.DropTable(
            name: "ApplicationSubmissionAttachments");

        migrationBuilder.DropTable(
            name: "SubmissionCounters");

        migrationBuilder.DropTable(
            name: "ApplicationSubmissions");
    }
}
