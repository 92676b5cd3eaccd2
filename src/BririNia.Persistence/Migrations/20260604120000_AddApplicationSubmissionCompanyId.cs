/*
 * Schema migration that links each application submission to at most one company via a nullable
 * integer column, an index on it and a foreign key to Companies. Down undoes these three steps in
 * reverse order.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using BririNia.Persistence.Model;

#nullable disable

namespace BririNia.Persistence.Migrations
{
    /// <summary>
    /// Adds ApplicationSubmissions.CompanyId as a nullable FK to Companies.Id.
    /// <para>
    /// Foreign key with no delete action (NO ACTION): a Company cannot be
    /// deleted while it still has submissions assigned (unless the submission
    /// gets CompanyId = null).
    /// </para>
    /// </summary>
    [DbContext(typeof(CertContext))]
    [Migration("20260604120000_AddApplicationSubmissionCompanyId")]
    public partial class AddApplicationSubmissionCompanyId : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Being nullable, the column needs no default, and existing rows simply hold null
            // after the upgrade.
            migrationBuilder.AddColumn<int>(
                name: "CompanyId",
                table: "ApplicationSubmissions",
                type: "int",
                nullable: true);

            // Indexing the referencing column speeds joins by company and the referential check
            // run when a Company row is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_ApplicationSubmissions_CompanyId",
                table: "ApplicationSubmissions",
                column: "CompanyId");

            // The column and index must already exist when this constraint is created.
            migrationBuilder.AddForeignKey(
                name: "FK_ApplicationSubmissions_Companies_CompanyId",
                table: "ApplicationSubmissions",
                column: "CompanyId",
                principalTable: "Companies",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The constraint is dropped first, since the column it references cannot be removed
            // while the constraint still exists.
            migrationBuilder.DropForeignKey(
                name: "FK_ApplicationSubmissions_Companies_CompanyId",
                table: "ApplicationSubmissions");

            migrationBuilder.DropIndex(
                name: "IX_ApplicationSubmissions_CompanyId",
                table: "ApplicationSubmissions");

            // Dropping the column discards every stored company assignment.
            migrationBuilder.DropColumn(
                name: "CompanyId",
                table: "ApplicationSubmissions");
        }
    }
}
