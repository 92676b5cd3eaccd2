/*
 * Reverts this migration's schema changes by removing the UserNotifications table and the notes
 * table's author link to People, dropping the constraint and index before the column they
 * reference.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable
#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace BririNia.Persistence.Migrations
{
    /// <inheritdoc />
    public partial class AddRevisionPortfolioUserNotifications : Migration
    {
        /// <inheritdoc />
        protected override void Down(Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
        {
            // Dropped first so the AuthorEmployeeId column is no longer referenced by a foreign
            // key.
            migrationBuilder.DropForeignKey("FK_ProductApprovalRevisionPortfolioNotes_People_AuthorEmployeeId", "ProductApprovalRevisionPortfolioNotes");

            migrationBuilder.DropTable("UserNotifications");

            migrationBuilder.DropIndex("IX_ProductApprovalRevisionPortfolioNotes_AuthorEmployeeId", "ProductApprovalRevisionPortfolioNotes");

            // Runs last, after the foreign key and index on this column are gone.
            migrationBuilder.DropColumn("AuthorEmployeeId", "ProductApprovalRevisionPortfolioNotes");
        }
    }
}
