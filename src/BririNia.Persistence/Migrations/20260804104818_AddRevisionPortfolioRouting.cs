/*
 * Adds two nullable columns to the Approvals table, an integer routing mode and a reason of up to
 * 500 characters, then sets the mode to 0 on existing ProductApproval rows that still hold NULL.
 * Down drops both columns again.
 */
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace BririNia.Persistence.Migrations;

/// <inheritdoc />
[DbContext(typeof(CertContext))]
[Migration("20260804104818_AddRevisionPortfolioRouting")]
public partial class AddRevisionPortfolioRouting : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // The default of 0 covers inserts that leave the column out, while the UPDATE below only
        // fills rows that are still NULL and only for the ProductApproval discriminator.
        migrationBuilder.AddColumn<int>(
            name: "RevisionPortfolioRoutingMode",
            table: "Approvals",
            type: "int",
            nullable: true,
            defaultValue: 0);

        migrationBuilder.AddColumn<string>(
            name: "RevisionPortfolioRoutingReason",
            table: "Approvals",
            type: "nvarchar(500)",
            maxLength: 500,
            nullable: true);

        // Only existing portfolio revision approvals get a baseline. Other
        // approval types deliberately remain NULL.
        migrationBuilder.Sql(
            """
            UPDATE [Approvals]
            SET [RevisionPortfolioRoutingMode] = 0
            WHERE [Discriminator] = N'ProductApproval'
              AND [RevisionPortfolioRoutingMode] IS NULL;
            """);
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Dropping the columns discards every stored mode and reason, so running Up again puts
        // ProductApproval rows back to 0 and leaves all reasons NULL.
        migrationBuilder.DropColumn(
            name: "RevisionPortfolioRoutingMode",
            table: "Approvals");

        migrationBuilder.DropColumn(
            name: "RevisionPortfolioRoutingReason",
            table: "Approvals");
    }
}
