using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using BririNia.Persistence.Model;

#nullable disable

namespace BririNia.Persistence.Migrations
{
    /// <summary>
    /// Dodaje ApplicationSubmissions.CompanyId jako nullable FK do Companies.Id.
    /// <para>
    /// Klucz obcy bez akcji przy usuwaniu (NO ACTION) — Company nie może być
    /// skasowana, dopóki ma przypisane submissiony (chyba że submission
    /// dostanie CompanyId = null).
    /// </para>
    /// </summary>
    [DbContext(typeof(CertContext))]
    [Migration("20260604120000_AddApplicationSubmissionCompanyId")]
    public partial class AddApplicationSubmissionCompanyId : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<int>(
                name: "CompanyId",
                table: "ApplicationSubmissions",
                type: "int",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_ApplicationSubmissions_CompanyId",
                table: "ApplicationSubmissions",
                column: "CompanyId");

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
            migrationBuilder.DropForeignKey(
                name: "FK_ApplicationSubmissions_Companies_CompanyId",
                table: "ApplicationSubmissions");

            migrationBuilder.DropIndex(
                name: "IX_ApplicationSubmissions_CompanyId",
                table: "ApplicationSubmissions");

            migrationBuilder.DropColumn(
                name: "CompanyId",
                table: "ApplicationSubmissions");
        }
    }
}
