/*
 * Creates a table that links roles to page identifiers, then seeds it for three named roles. Up
 * must create the table before running the seed SQL, because the inserts target it. Down drops the
 * table, which also removes every seeded row.
 */
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace BririNia.Persistence.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(CertContext))]
    [Migration("20260807084800_RolePagePermissions")]
    public partial class RolePagePermissions : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // PageId is a free-text key of up to 100 characters; only RoleId gets a foreign key,
            // so page values are not checked against any other table.
            migrationBuilder.CreateTable(
                name: "RolePagePermissions",
                columns: table => new
                {
                    RoleId = table.Column<int>(type: "int", nullable: false),
                    PageId = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: false)
                },
                constraints: table =>
                {
                    // The composite key allows each role and page pair only once, so inserting an
                    // existing pair would fail.
                    table.PrimaryKey("PK_RolePagePermissions", x => new { x.RoleId, x.PageId });
                    // Cascade delete means removing a role also removes all of its page
                    // permissions.
                    table.ForeignKey(
                        name: "FK_RolePagePermissions_Roles_RoleId",
                        column: x => x.RoleId,
                        principalTable: "Roles",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The guard counts distinct matching role names and throws error 51000 unless all
            // three exist, so no inserts run when any role is missing. If each name matches
            // exactly one role, Prosjektleder gets 14 + 1 + 7 = 22 pages, Forskningsleder 14 + 1 =
            // 15, and Personsertifisering 14. That gives 51 rows in total, and the three page
            // lists do not overlap.
            migrationBuilder.Sql(
                """
                IF (
                    SELECT COUNT(DISTINCT [Name])
                    FROM [Roles]
                    WHERE [Name] IN (N'Prosjektleder', N'Forskningsleder', N'Personsertifisering')
                ) <> 3
                    THROW 51000, 'Cannot seed role page permissions because a configurable role is missing.', 1;

                INSERT INTO [RolePagePermissions] ([RoleId], [PageId])
                SELECT [role].[Id], [page].[PageId]
                FROM [Roles] AS [role]
                CROSS JOIN (VALUES
                    (N'product-approvals-all'),
                    (N'product-approvals-tg'),
                    (N'product-approvals-ps'),
                    (N'product-approvals-eta'),
                    (N'product-approvals-cpr'),
                    (N'product-approvals-ngs'),
                    (N'product-approvals-environmental'),
                    (N'person-approvals-all'),
                    (N'person-approvals-cleaning-quality'),
                    (N'person-approvals-mini-treatment-plants'),
                    (N'person-approvals-radon-services'),
                    (N'customer-companies'),
                    (N'customer-people'),
                    (N'projects')
                ) AS [page]([PageId])
                WHERE [role].[Name] IN (N'Prosjektleder', N'Forskningsleder', N'Personsertifisering');

                INSERT INTO [RolePagePermissions] ([RoleId], [PageId])
                SELECT [role].[Id], N'revision-portfolio'
                FROM [Roles] AS [role]
                WHERE [role].[Name] IN (N'Prosjektleder', N'Forskningsleder');

                INSERT INTO [RolePagePermissions] ([RoleId], [PageId])
                SELECT [role].[Id], [page].[PageId]
                FROM [Roles] AS [role]
                CROSS JOIN (VALUES
                    (N'follow-ups'),
                    (N'applications'),
                    (N'reports-historical-control-fees'),
                    (N'reports-contract-pending'),
                    (N'reports-control-costs'),
                    (N'reports-renewal-pending'),
                    (N'reports-valid-approvals-per-year')
                ) AS [page]([PageId])
                WHERE [role].[Name] = N'Prosjektleder';
                """);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also discards the seeded permissions, so no separate delete step
            // is needed.
            migrationBuilder.DropTable(
                name: "RolePagePermissions");
        }
    }
}
