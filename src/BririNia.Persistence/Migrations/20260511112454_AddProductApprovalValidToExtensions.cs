/*
 * Entity Framework Core migration that adds a table for recording changes to an approval's
 * valid-to date, storing the date before and after, an optional comment, when it happened and an
 * optional employee. Up builds the table, its two foreign keys and two indexes; Down removes the
 * table again.
 */
using System;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace BririNia.Persistence.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(CertContext))]
    [Migration("20260511112454_AddProductApprovalValidToExtensions")]
    public partial class AddProductApprovalValidToExtensions : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Id is an identity column seeded at 1 and stepping by 1; only ExtensionComment and
            // ExtendedByEmployeeId allow null.
            migrationBuilder.CreateTable(
                name: "ProductApprovalValidToExtensions",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    ProductApprovalId = table.Column<int>(type: "int", nullable: false),
                    ValidToBefore = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ValidToAfter = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ExtensionComment = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ExtendedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ExtendedByEmployeeId = table.Column<int>(type: "int", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ProductApprovalValidToExtensions", x => x.Id);
                    // Cascade means deleting an Approvals row also deletes every extension row
                    // that points to it.
                    table.ForeignKey(
                        name: "FK_ProductApprovalValidToExtensions_Approvals_ProductApprovalId",
                        column: x => x.ProductApprovalId,
                        principalTable: "Approvals",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // With NoAction, SQL Server refuses to delete a People row while any extension
                    // still references it, rather than clearing the column.
                    table.ForeignKey(
                        name: "FK_ProductApprovalValidToExtensions_People_ExtendedByEmployeeId",
                        column: x => x.ExtendedByEmployeeId,
                        principalTable: "People",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.NoAction);
                });

            // This single-column index covers lookups and key checks on ExtendedByEmployeeId.
            migrationBuilder.CreateIndex(
                name: "IX_ProductApprovalValidToExtensions_ExtendedByEmployeeId",
                table: "ProductApprovalValidToExtensions",
                column: "ExtendedByEmployeeId");

            // Because ProductApprovalId leads this index, it can serve queries for one approval's
            // extensions ordered by ExtendedAt.
            migrationBuilder.CreateIndex(
                name: "IX_ProductApprovalValidToExtensions_ProductApprovalId_ExtendedAt",
                table: "ProductApprovalValidToExtensions",
                columns: new[] { "ProductApprovalId", "ExtendedAt" });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also drops its keys and indexes, and every stored extension row
            // is lost.
            migrationBuilder.DropTable(
                name: "ProductApprovalValidToExtensions");
        }
    }
}
