/*
 * Creates, on SQL Server, the application_submissions table that holds one row per submitted
 * application, and removes it again on rollback. Up builds the table with an identity key and
 * fifteen foreign keys: fourteen point to application_lookups.id and one points to users.id. It
 * then adds one non-unique index for each foreign-key column. Down drops the whole table. The
 * constraints point at application_lookups and users, so both tables must already exist when Up
 * runs. The DbContext and Migration attributes tie the class to CertContext and give the
 * identifier that EF Core records once the migration is applied.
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
    [Migration("20260601112530_AddApplicationSubmissions")]
    public partial class AddApplicationSubmissions : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Every column except id, user_id, submitted_at and created_at is nullable. id is
            // filled by identity and the two timestamps by GETUTCDATE(), so an insert needs only
            // user_id. The *_path integer columns named in the constraints below hold ids of
            // application_lookups rows. Other ints such as cscs_number, and the text columns, are
            // stored as given with no reference check. The maxLength values match the nvarchar
            // sizes, so a longer string fails on insert.
            migrationBuilder.CreateTable(
                name: "application_submissions",
                columns: table => new
                {
                    id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    user_id = table.Column<int>(type: "int", nullable: false),
                    submitted_at = table.Column<DateTime>(type: "datetime2", nullable: false, defaultValueSql: "GETUTCDATE()"),
                    created_at = table.Column<DateTime>(type: "datetime2", nullable: false, defaultValueSql: "GETUTCDATE()"),
                    reviewed_at = table.Column<DateTime>(type: "datetime2", nullable: true),
                    reviewed_byId = table.Column<int>(type: "int", nullable: true),
                    review_notes = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    request_cert_category_path = table.Column<int>(type: "int", nullable: true),
                    request_cert_coverage_area_path = table.Column<int>(type: "int", nullable: true),
                    grant_imported_certs = table.Column<bool>(type: "bit", nullable: true),
                    grant_owner_certs = table.Column<bool>(type: "bit", nullable: true),
                    grant_read_only = table.Column<bool>(type: "bit", nullable: true),
                    citb_licence_number = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: true),
                    cii_membership_number = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: true),
                    application_body_path = table.Column<int>(type: "int", nullable: true),
                    trade_founder_member_number = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: true),
                    cscs_number = table.Column<int>(type: "int", nullable: true),
                    inter_lodge_employer_number = table.Column<int>(type: "int", nullable: true),
                    smack_membership_number = table.Column<int>(type: "int", nullable: true),
                    recorded_installer_code_path = table.Column<int>(type: "int", nullable: true),
                    recommended_by_8000_path = table.Column<int>(type: "int", nullable: true),
                    criticalservicetype_path = table.Column<int>(type: "int", nullable: true),
                    application_session_reference = table.Column<int>(type: "int", nullable: true),
                    at_owner_path = table.Column<int>(type: "int", nullable: true),
                    wps_approval_number = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: true),
                    member_8000_path = table.Column<int>(type: "int", nullable: true),
                    finance_scheme_path = table.Column<int>(type: "int", nullable: true),
                    otherscheme_path = table.Column<int>(type: "int", nullable: true),
                    otherfinanceschemes_path = table.Column<string>(type: "nvarchar(500)", maxLength: 500, nullable: true),
                    finance_provider_path = table.Column<int>(type: "int", nullable: true),
                    finance_provider_other = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: true),
                    rmi_provider_path = table.Column<int>(type: "int", nullable: true),
                    rmi_provider_other = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: true),
                    sercos_path = table.Column<int>(type: "int", nullable: true),
                    sercos_part_numbers = table.Column<string>(type: "nvarchar(500)", maxLength: 500, nullable: true),
                    rule16_confirmed = table.Column<bool>(type: "bit", nullable: true),
                    rule18_confirmed = table.Column<bool>(type: "bit", nullable: true),
                    wnu15_confirmed = table.Column<bool>(type: "bit", nullable: true)
                },
                constraints: table =>
                {
                    // id is an identity column that starts at 1 and steps by 1, so SQL Server
                    // assigns the key on insert and callers do not supply it.
                    table.PrimaryKey("PK_application_submissions", x => x.id);
                    // None of these foreign keys passes onDelete, so EF Core's default of no
                    // action applies. Deleting an application_lookups or users row that is still
                    // referenced here fails; it neither cascades nor sets the column to null. A
                    // null in a referencing column is not checked, so a field left empty needs no
                    // lookup row.
                    table.ForeignKey(
                        name: "FK_appl_sub_appl_sess_ref",
                        column: x => x.application_session_reference,
                        principalTable: "application_lookups",
                        principalColumn: "id");
                    // This constraint and the other *_path constraints all point at the same
                    // lookup table. The database therefore checks only that an id exists in
                    // application_lookups. It cannot tell, for example, a finance provider id from
                    // an RMI provider id.
                    table.ForeignKey(
                        name: "FK_appl_sub_app_body",
                        column: x => x.application_body_path,
                        principalTable: "application_lookups",
                        principalColumn: "id");
                    table.ForeignKey(
                        name: "FK_appl_sub_at_owner",
                        column: x => x.at_owner_path,
                        principalTable: "application_lookups",
                        principalColumn: "id");
                    table.ForeignKey(
                        name: "FK_appl_sub_cs_type",
                        column: x => x.criticalservicetype_path,
                        principalTable: "application_lookups",
                        principalColumn: "id");
                    table.ForeignKey(
                        name: "FK_appl_sub_fin_prov",
                        column: x => x.finance_provider_path,
                        principalTable: "application_lookups",
                        principalColumn: "id");
                    table.ForeignKey(
                        name: "FK_appl_sub_fin_sch",
                        column: x => x.finance_scheme_path,
                        principalTable: "application_lookups",
                        principalColumn: "id");
                    // Constraint names are given explicitly and are often shortened. A later
                    // migration that drops or renames one must use this exact string, such as
                    // FK_appl_sub_member_8000, not a name derived from the column.
                    table.ForeignKey(
                        name: "FK_appl_sub_member_8000",
                        column: x => x.member_8000_path,
                        principalTable: "application_lookups",
                        principalColumn: "id");
                    table.ForeignKey(
                        name: "FK_appl_sub_othersched",
                        column: x => x.otherscheme_path,
                        principalTable: "application_lookups",
                        principalColumn: "id");
                    table.ForeignKey(
                        name: "FK_appl_sub_recorder_cod",
                        column: x => x.recorded_installer_code_path,
                        principalTable: "application_lookups",
                        principalColumn: "id");
                    table.ForeignKey(
                        name: "FK_appl_sub_rec_8000",
                        column: x => x.recommended_by_8000_path,
                        principalTable: "application_lookups",
                        principalColumn: "id");
                    table.ForeignKey(
                        name: "FK_appl_sub_request_cert_catego",
                        column: x => x.request_cert_category_path,
                        principalTable: "application_lookups",
                        principalColumn: "id");
                    table.ForeignKey(
                        name: "FK_appl_sub_request_cert_covera",
                        column: x => x.request_cert_coverage_area_path,
                        principalTable: "application_lookups",
                        principalColumn: "id");
                    table.ForeignKey(
                        name: "FK_appl_sub_rmi_prov",
                        column: x => x.rmi_provider_path,
                        principalTable: "application_lookups",
                        principalColumn: "id");
                    // otherfinanceschemes_path is an nvarchar(500) column despite its suffix, so
                    // it has no constraint in this list. sercos_path is the last reference to
                    // application_lookups.
                    table.ForeignKey(
                        name: "FK_appl_sub_sercos",
                        column: x => x.sercos_path,
                        principalTable: "application_lookups",
                        principalColumn: "id");
                    // user_id is the only non-nullable foreign key and the only one to users, so
                    // every submission must name an existing user when it is inserted.
                    table.ForeignKey(
                        name: "FK_appl_sub_user_id",
                        column: x => x.user_id,
                        principalTable: "users",
                        principalColumn: "id");
                });

            // SQL Server does not index foreign-key columns on its own, so one index is created
            // for each constrained column. These indexes speed up joins to the lookup and users
            // tables, and the reference check made when a principal row is deleted. None is
            // unique, so many submissions may share the same lookup value.
            migrationBuilder.CreateIndex(
                name: "IX_application_submissions_application_body_path",
                table: "application_submissions",
                column: "application_body_path");

            migrationBuilder.CreateIndex(
                name: "IX_application_submissions_application_session_reference",
                table: "application_submissions",
                column: "application_session_reference");

            migrationBuilder.CreateIndex(
                name: "IX_application_submissions_at_owner_path",
                table: "application_submissions",
                column: "at_owner_path");

            migrationBuilder.CreateIndex(
                name: "IX_application_submissions_criticalservicetype_path",
                table: "application_submissions",
                column: "criticalservicetype_path");

            migrationBuilder.CreateIndex(
                name: "IX_application_submissions_finance_provider_path",
                table: "application_submissions",
                column: "finance_provider_path");

            migrationBuilder.CreateIndex(
                name: "IX_application_submissions_finance_scheme_path",
                table: "application_submissions",
                column: "finance_scheme_path");

            migrationBuilder.CreateIndex(
                name: "IX_application_submissions_member_8000_path",
                table: "application_submissions",
                column: "member_8000_path");

            migrationBuilder.CreateIndex(
                name: "IX_application_submissions_otherscheme_path",
                table: "application_submissions",
                column: "otherscheme_path");

            migrationBuilder.CreateIndex(
                name: "IX_application_submissions_recorded_installer_code_path",
                table: "application_submissions",
                column: "recorded_installer_code_path");

            migrationBuilder.CreateIndex(
                name: "IX_application_submissions_recommended_by_8000_path",
                table: "application_submissions",
                column: "recommended_by_8000_path");

            migrationBuilder.CreateIndex(
                name: "IX_application_submissions_request_cert_category_path",
                table: "application_submissions",
                column: "request_cert_category_path");

            // Index names are separate from constraint names and here run longer than the
            // shortened constraint names. A later migration must drop each one by its own name.
            migrationBuilder.CreateIndex(
                name: "IX_application_submissions_request_cert_coverage_area_path",
                table: "application_submissions",
                column: "request_cert_coverage_area_path");

            migrationBuilder.CreateIndex(
                name: "IX_application_submissions_rmi_provider_path",
                table: "application_submissions",
                column: "rmi_provider_path");

            migrationBuilder.CreateIndex(
                name: "IX_application_submissions_sercos_path",
                table: "application_submissions",
                column: "sercos_path");

            // This index is not unique, so one user can hold any number of submissions, and they
            // can still be found by user_id without a full table scan.
            migrationBuilder.CreateIndex(
                name: "IX_application_submissions_user_id",
                table: "application_submissions",
                column: "user_id");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also removes its primary key, foreign keys and indexes, so Down
            // needs no separate DropIndex or DropForeignKey calls. All stored submissions are
            // lost, and the referenced application_lookups and users tables are left as they are.
            migrationBuilder.DropTable(
                name: "application_submissions");
        }
    }
}
