/*
 * An Entity Framework Core migration for CertContext that adds a required boolean IsNotRelevant
 * column to RevisionChecklistSections in Up and removes it in Down.
 */
#nullable disable

namespace BririNia.Persistence.Migrations;

/// <inheritdoc />
[Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(BririNia.Persistence.Model.CertContext))]
[Microsoft.EntityFrameworkCore.Migrations.Migration("20260617055748_AddSectionIsNotRelevant")]
public partial class AddSectionIsNotRelevant : Microsoft.EntityFrameworkCore.Migrations.Migration
{
    /// <inheritdoc />
    protected override void Up(Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
    {
        // The column is non-nullable, so rows that already exist need a value; defaultValue fills
        // them with false.
        migrationBuilder.AddColumn<bool>(
            name: "IsNotRelevant",
            table: "RevisionChecklistSections",
            type: "bit",
            nullable: false,
            defaultValue: false);
    }

    /// <inheritdoc />
    protected override void Down(Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
    {
        // Dropping the column discards every flag value stored since Up ran.
        migrationBuilder.DropColumn(
            name: "IsNotRelevant",
            table: "RevisionChecklistSections");
    }
}
