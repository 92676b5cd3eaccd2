/*
 * Extends the CertContext schema so application submissions can be archived, assigned to a head of
 * research and tagged with product groups, and splits one page permission into two. Up first adds
 * six nullable columns to ApplicationSubmissions, then a join table keyed by submission and
 * product group id, then indexes and foreign keys to People, and finally rewrites
 * RolePagePermissions in one SQL batch. Down runs the same steps in reverse order: it merges the
 * permissions back, then drops the foreign keys, the join table, the indexes and the columns.
 */
using System;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace BririNia.Persistence.Migrations
{
    [DbContext(typeof(CertContext))]
    [Migration("20260811121010_AddApplicationReviewWorkflow")]
    public partial class AddApplicationReviewWorkflow : Migration
    {
        /// <summary>
        /// Columns are added before the indexes and foreign keys that name them, because those
        /// statements fail on columns that do not exist yet.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Every new column is nullable and has no default, so existing submission rows stay
            // valid and read as not archived, not assigned and never forwarded.
            migrationBuilder.AddColumn<DateTime>(
                name: "ArchivedAt",
                table: "ApplicationSubmissions",
                type: "datetime2",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "ArchivedByEmployeeId",
                table: "ApplicationSubmissions",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "AssignedAt",
                table: "ApplicationSubmissions",
                type: "datetime2",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "AssignedHeadOfResearchId",
                table: "ApplicationSubmissions",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "LastForwardedAt",
                table: "ApplicationSubmissions",
                type: "datetime2",
                nullable: true);

            // Free text capped at 2000 characters; longer values are rejected by the column type
            // rather than truncated here.
            migrationBuilder.AddColumn<string>(
                name: "SpecialistAreas",
                table: "ApplicationSubmissions",
                type: "nvarchar(2000)",
                maxLength: 2000,
                nullable: true);

            // The composite primary key on (ApplicationSubmissionId, ProductGroupId) lets a
            // submission list each product group at most once, and it also serves lookups by
            // submission.
            migrationBuilder.CreateTable(
                name: "ApplicationSubmissionProductGroups",
                columns: table => new
                {
                    ApplicationSubmissionId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ProductGroupId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey(
                        "PK_ApplicationSubmissionProductGroups",
                        x => new { x.ApplicationSubmissionId, x.ProductGroupId });
                    // Cascade means deleting a submission also deletes all of its product group
                    // rows.
                    table.ForeignKey(
                        name: "FK_ApplicationSubmissionProductGroups_ApplicationSubmissions_ApplicationSubmissionId",
                        column: x => x.ApplicationSubmissionId,
                        principalTable: "ApplicationSubmissions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateIndex(
                name: "IX_ApplicationSubmissions_ArchivedAt_ArchivedByEmployeeId",
                table: "ApplicationSubmissions",
                columns: new[] { "ArchivedAt", "ArchivedByEmployeeId" });

            migrationBuilder.CreateIndex(
                name: "IX_ApplicationSubmissions_ArchivedByEmployeeId",
                table: "ApplicationSubmissions",
                column: "ArchivedByEmployeeId");

            // The column order puts the assignee first, so the index can serve queries that filter
            // by AssignedHeadOfResearchId alone, or by assignee and ArchivedAt, with SubmittedAt
            // available for ordering.
            migrationBuilder.CreateIndex(
                name: "IX_ApplicationSubmissions_AssignedHeadOfResearchId_ArchivedAt_SubmittedAt",
                table: "ApplicationSubmissions",
                columns: new[] { "AssignedHeadOfResearchId", "ArchivedAt", "SubmittedAt" });

            migrationBuilder.CreateIndex(
                name: "IX_ApplicationSubmissionProductGroups_ProductGroupId",
                table: "ApplicationSubmissionProductGroups",
                column: "ProductGroupId");

            // With no onDelete argument, EF Core uses NoAction, so a person cannot be deleted
            // while a submission still references them as archiver or assignee.
            migrationBuilder.AddForeignKey(
                name: "FK_ApplicationSubmissions_People_ArchivedByEmployeeId",
                table: "ApplicationSubmissions",
                column: "ArchivedByEmployeeId",
                principalTable: "People",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_ApplicationSubmissions_People_AssignedHeadOfResearchId",
                table: "ApplicationSubmissions",
                column: "AssignedHeadOfResearchId",
                principalTable: "People",
                principalColumn: "Id");

            // Three statements run in order. For example, a role 5 that holds 'applications' gains
            // (5,'applications-products') and (5,'applications-people'), and pairs it already has
            // are skipped. Roles named in the VALUES list get their single page, and a missing
            // role name simply matches nothing. The old 'applications' rows are deleted last,
            // because deleting them first would leave the first insert with nothing to copy.
            migrationBuilder.Sql("""
INSERT INTO [RolePagePermissions] ([RoleId], [PageId])
SELECT [existing].[RoleId], [page].[PageId]
FROM [RolePagePermissions] AS [existing]
CROSS JOIN (VALUES
    (N'applications-products'),
    (N'applications-people')
) AS [page]([PageId])
WHERE [existing].[PageId] = N'applications'
  AND NOT EXISTS (
      SELECT 1
      FROM [RolePagePermissions] AS [target]
      WHERE [target].[RoleId] = [existing].[RoleId]
        AND [target].[PageId] = [page].[PageId]);

INSERT INTO [RolePagePermissions] ([RoleId], [PageId])
SELECT [role].[Id], [grant].[PageId]
FROM [Roles] AS [role]
INNER JOIN (VALUES
    (N'Forskningsleder', N'applications-products'),
    (N'Personsertifisering', N'applications-people')
) AS [grant]([RoleName], [PageId]) ON [grant].[RoleName] = [role].[Name]
WHERE NOT EXISTS (
    SELECT 1
    FROM [RolePagePermissions] AS [target]
    WHERE [target].[RoleId] = [role].[Id]
      AND [target].[PageId] = [grant].[PageId]);

DELETE FROM [RolePagePermissions]
WHERE [PageId] = N'applications';
""");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Any role holding either new page gets one 'applications' row, with DISTINCT
            // collapsing roles that hold both. After that, the split rows are removed. A role
            // granted only one split page by name ends up with the full 'applications' page.
            migrationBuilder.Sql("""
INSERT INTO [RolePagePermissions] ([RoleId], [PageId])
SELECT DISTINCT [source].[RoleId], N'applications'
FROM [RolePagePermissions] AS [source]
WHERE [source].[PageId] IN (N'applications-products', N'applications-people')
  AND NOT EXISTS (
      SELECT 1
      FROM [RolePagePermissions] AS [target]
      WHERE [target].[RoleId] = [source].[RoleId]
        AND [target].[PageId] = N'applications');

DELETE FROM [RolePagePermissions]
WHERE [PageId] IN (N'applications-products', N'applications-people');
""");

            // Foreign keys are dropped before the columns they use.
            migrationBuilder.DropForeignKey(
                name: "FK_ApplicationSubmissions_People_ArchivedByEmployeeId",
                table: "ApplicationSubmissions");

            migrationBuilder.DropForeignKey(
                name: "FK_ApplicationSubmissions_People_AssignedHeadOfResearchId",
                table: "ApplicationSubmissions");

            migrationBuilder.DropTable(
                name: "ApplicationSubmissionProductGroups");

            // Indexes are dropped before their columns, since a column cannot be dropped while an
            // index still covers it.
            migrationBuilder.DropIndex(
                name: "IX_ApplicationSubmissions_ArchivedAt_ArchivedByEmployeeId",
                table: "ApplicationSubmissions");

            migrationBuilder.DropIndex(
                name: "IX_ApplicationSubmissions_ArchivedByEmployeeId",
                table: "ApplicationSubmissions");

            migrationBuilder.DropIndex(
                name: "IX_ApplicationSubmissions_AssignedHeadOfResearchId_ArchivedAt_SubmittedAt",
                table: "ApplicationSubmissions");

            // Dropping these columns discards all archive, assignment, forwarding and
            // specialist-area data, and Up cannot restore it.
            migrationBuilder.DropColumn(name: "ArchivedAt", table: "ApplicationSubmissions");
            migrationBuilder.DropColumn(name: "ArchivedByEmployeeId", table: "ApplicationSubmissions");
            migrationBuilder.DropColumn(name: "AssignedAt", table: "ApplicationSubmissions");
            migrationBuilder.DropColumn(name: "AssignedHeadOfResearchId", table: "ApplicationSubmissions");
            migrationBuilder.DropColumn(name: "LastForwardedAt", table: "ApplicationSubmissions");
            migrationBuilder.DropColumn(name: "SpecialistAreas", table: "ApplicationSubmissions");
        }
    }
}
