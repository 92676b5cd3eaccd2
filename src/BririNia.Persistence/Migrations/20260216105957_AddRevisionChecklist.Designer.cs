using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace BririNia.Persistence.Migrations
{
    public partial class AddRevisionChecklist : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "RevisionChecklistTasks");

            migrationBuilder.DropTable(
                name: "RevisionChecklistTemplateTasks");

            migrationBuilder.DropTable(
                name: "RevisionChecklistSections");

            migrationBuilder.DropTable(
                name: "RevisionChecklistTemplateSections");

            migrationBuilder.DropTable(
                name: "RevisionChecklists");

            migrationBuilder.DropTable(
                name: "RevisionChecklistTemplates");
        }
    }
}
