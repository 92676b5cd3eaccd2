/*
 * Extends the revision checklist schema so that tasks can demand a supporting document and can
 * hold dated entries with an optional uploaded file. Up adds a non-null RequiresDocument flag to
 * both the template task table and the task table. It then creates the
 * RevisionChecklistTaskEntries table keyed to RevisionChecklistTasks, sets the flag to false on
 * template rows 1 to 29, and finally indexes the new foreign key. Down drops the entries table and
 * then both flag columns, which discards every entry and stored upload.
 */
using System;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace BririNia.Persistence.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(CertContext))]
    [Migration("20260323144422_AddRevisionChecklistTaskEntry")]
    public partial class AddRevisionChecklistTaskEntry : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is non-null, existing template rows need a value, and the default
            // of false fills them. So after Up no template task demands a document until someone
            // changes it.
            migrationBuilder.AddColumn<bool>(
                name: "RequiresDocument",
                table: "RevisionChecklistTemplateTasks",
                type: "bit",
                nullable: false,
                defaultValue: false);

            // The same flag is added separately to concrete tasks, so each task row stores its own
            // value, independent of the template column. Existing tasks also start at false
            // through the default.
            migrationBuilder.AddColumn<bool>(
                name: "RequiresDocument",
                table: "RevisionChecklistTasks",
                type: "bit",
                nullable: false,
                defaultValue: false);

            // Each row is one entry under a checklist task. TaskCode and Description are required,
            // with limits of 200 and 2000 characters. TaskTitle and all five UploadedCertificate
            // columns are nullable, so an entry can be stored before any file is attached. The
            // file bytes go in varbinary(max), alongside a 250-character name and path, a
            // 50-character type and an upload timestamp.
            migrationBuilder.CreateTable(
                name: "RevisionChecklistTaskEntries",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    RevisionChecklistTaskId = table.Column<int>(type: "int", nullable: false),
                    TaskCode = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: false),
                    TaskTitle = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: true),
                    Description = table.Column<string>(type: "nvarchar(2000)", maxLength: 2000, nullable: false),
                    DueDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    IsCompleted = table.Column<bool>(type: "bit", nullable: false),
                    UploadedCertificateFileName = table.Column<string>(type: "nvarchar(250)", maxLength: 250, nullable: true),
                    UploadedCertificatePath = table.Column<string>(type: "nvarchar(250)", maxLength: 250, nullable: true),
                    UploadedCertificateData = table.Column<byte[]>(type: "varbinary(max)", nullable: true),
                    UploadedCertificateType = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: true),
                    UploadedCertificateUploadDate = table.Column<DateTime>(type: "datetime2", nullable: true)
                },
                constraints: table =>
                {
                    // Id is an identity column starting at 1 and stepping by 1. The database
                    // assigns the keys, and ordinary inserts cannot supply them.
                    table.PrimaryKey("PK_RevisionChecklistTaskEntries", x => x.Id);
                    // Every entry must point at an existing task. With cascade delete, removing a
                    // task row also removes all of its entries, including their uploaded data.
                    table.ForeignKey(
                        name: "FK_RevisionChecklistTaskEntries_RevisionChecklistTasks_RevisionChecklistTaskId",
                        column: x => x.RevisionChecklistTaskId,
                        principalTable: "RevisionChecklistTasks",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // These explicit updates write false on template rows with Ids 1 through 29, which is
            // the same value the column default already gave them in the first step. They must run
            // after that AddColumn, because the column does not exist before it.
            migrationBuilder.UpdateData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 1,
                column: "RequiresDocument",
                value: false);

            migrationBuilder.UpdateData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 2,
                column: "RequiresDocument",
                value: false);

            migrationBuilder.UpdateData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 3,
                column: "RequiresDocument",
                value: false);

            migrationBuilder.UpdateData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 4,
                column: "RequiresDocument",
                value: false);

            migrationBuilder.UpdateData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 5,
                column: "RequiresDocument",
                value: false);

            migrationBuilder.UpdateData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 6,
                column: "RequiresDocument",
                value: false);

            migrationBuilder.UpdateData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 7,
                column: "RequiresDocument",
                value: false);

            migrationBuilder.UpdateData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 8,
                column: "RequiresDocument",
                value: false);

            migrationBuilder.UpdateData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 9,
                column: "RequiresDocument",
                value: false);

            migrationBuilder.UpdateData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 10,
                column: "RequiresDocument",
                value: false);

            migrationBuilder.UpdateData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 11,
                column: "RequiresDocument",
                value: false);

            migrationBuilder.UpdateData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 12,
                column: "RequiresDocument",
                value: false);

            migrationBuilder.UpdateData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 13,
                column: "RequiresDocument",
                value: false);

            migrationBuilder.UpdateData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 14,
                column: "RequiresDocument",
                value: false);

            migrationBuilder.UpdateData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 15,
                column: "RequiresDocument",
                value: false);

            migrationBuilder.UpdateData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 16,
                column: "RequiresDocument",
                value: false);

            migrationBuilder.UpdateData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 17,
                column: "RequiresDocument",
                value: false);

            migrationBuilder.UpdateData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 18,
                column: "RequiresDocument",
                value: false);

            migrationBuilder.UpdateData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 19,
                column: "RequiresDocument",
                value: false);

            migrationBuilder.UpdateData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 20,
                column: "RequiresDocument",
                value: false);

            migrationBuilder.UpdateData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 21,
                column: "RequiresDocument",
                value: false);

            migrationBuilder.UpdateData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 22,
                column: "RequiresDocument",
                value: false);

            migrationBuilder.UpdateData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 23,
                column: "RequiresDocument",
                value: false);

            migrationBuilder.UpdateData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 24,
                column: "RequiresDocument",
                value: false);

            migrationBuilder.UpdateData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 25,
                column: "RequiresDocument",
                value: false);

            migrationBuilder.UpdateData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 26,
                column: "RequiresDocument",
                value: false);

            migrationBuilder.UpdateData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 27,
                column: "RequiresDocument",
                value: false);

            migrationBuilder.UpdateData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 28,
                column: "RequiresDocument",
                value: false);

            // This is the last update of the run. A template row with an Id outside 1 to 29 gets
            // its false only from the column default.
            migrationBuilder.UpdateData(
                table: "RevisionChecklistTemplateTasks",
                keyColumn: "Id",
                keyValue: 29,
                column: "RequiresDocument",
                value: false);

            // SQL Server does not index foreign key columns by itself, so this index backs lookups
            // of a task's entries and the cascade delete. It comes after CreateTable because the
            // table must exist first.
            migrationBuilder.CreateIndex(
                name: "IX_RevisionChecklistTaskEntries_RevisionChecklistTaskId",
                table: "RevisionChecklistTaskEntries",
                column: "RevisionChecklistTaskId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The entries table goes first and takes its foreign key with it. Its rows, including
            // uploaded files, are lost, and reapplying Up does not restore them.
            migrationBuilder.DropTable(
                name: "RevisionChecklistTaskEntries");

            // Dropping the flag also discards any true values set after Up ran, so Down has no
            // need to undo the updates to rows 1 to 29.
            migrationBuilder.DropColumn(
                name: "RequiresDocument",
                table: "RevisionChecklistTemplateTasks");

            // The task-level copy of the flag is removed last, which drops the second column Up
            // added.
            migrationBuilder.DropColumn(
                name: "RequiresDocument",
                table: "RevisionChecklistTasks");
        }
    }
}
