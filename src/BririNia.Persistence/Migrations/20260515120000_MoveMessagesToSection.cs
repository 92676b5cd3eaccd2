/*
 * Gives each task message a direct, required link to its checklist section, copied from the
 * section of the task it currently belongs to, and makes the task link optional. Up must run in
 * order: the new column starts nullable so existing rows can be backfilled by raw SQL, and only
 * then becomes NOT NULL. After that the old task foreign key is dropped so the task column can be
 * relaxed, and new constraints are added: deleting a section removes its messages, while deleting
 * a task does not. Down removes the section link and restores the required task link with its
 * cascade.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace BririNia.Persistence.Migrations
{
    /// <summary>
    /// Adds a direct FK from RevisionChecklistTaskMessages to its section, backfills it
    /// from the parent leaf ROW's section, relaxes RevisionChecklistTaskId to nullable, and swaps
    /// the old leaf FK for Cascade(section) + NoAction(leaf).
    /// </summary>
    [DbContext(typeof(BririNia.Persistence.Model.CertContext))]
    [Migration("20260515120000_MoveMessagesToSection")]
    public partial class MoveMessagesToSection : Migration
    {
        public MoveMessagesToSection()
        {
        }

        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // 1. Add nullable and backfill from the parent leaf ROW's section.
            migrationBuilder.AddColumn<int>(
                name: "RevisionChecklistSectionId",
                table: "RevisionChecklistTaskMessages",
                type: "int",
                nullable: true);

            // Runs between adding the nullable column and hardening it, so existing rows get a
            // value before NOT NULL is enforced. For example, a message with task 7, whose task
            // row has SectionId 3, gets section 3. The inner join updates only messages that match
            // a task row, and any message left null makes the next step fail.
            migrationBuilder.Sql(@"UPDATE m
SET m.RevisionChecklistSectionId = t.SectionId
FROM RevisionChecklistTaskMessages m
JOIN RevisionChecklistTasks t ON t.Id = m.RevisionChecklistTaskId");

            // 2. Harden RevisionChecklistSectionId to NOT NULL.
            migrationBuilder.AlterColumn<int>(
                name: "RevisionChecklistSectionId",
                table: "RevisionChecklistTaskMessages",
                type: "int",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "int",
                oldNullable: true);

            // 3. Drop the old Cascade leaf FK.
            migrationBuilder.DropForeignKey(
                name: "FK_RevisionChecklistTaskEntries_RevisionChecklistTasks_RevisionChecklistTaskId",
                table: "RevisionChecklistTaskMessages");

            // 4. Relax RevisionChecklistTaskId to nullable.
            migrationBuilder.AlterColumn<int>(
                name: "RevisionChecklistTaskId",
                table: "RevisionChecklistTaskMessages",
                type: "int",
                nullable: true,
                oldClrType: typeof(int),
                oldType: "int");

            // 5. New indexes + FKs: Cascade on section delete, no action on leaf delete.
            migrationBuilder.CreateIndex(
                name: "IX_RevisionChecklistTaskMessages_RevisionChecklistSectionId",
                table: "RevisionChecklistTaskMessages",
                column: "RevisionChecklistSectionId");

            // Deleting a section now deletes its messages directly through this column, not
            // through their task.
            migrationBuilder.AddForeignKey(
                name: "FK_RevisionChecklistTaskMessages_RevisionChecklistSections_RevisionChecklistSectionId",
                table: "RevisionChecklistTaskMessages",
                column: "RevisionChecklistSectionId",
                principalTable: "RevisionChecklistSections",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            // With NoAction, the database rejects deleting a task while messages still reference
            // it, unless their task id is cleared first.
            migrationBuilder.AddForeignKey(
                name: "FK_RevisionChecklistTaskMessages_RevisionChecklistTasks_RevisionChecklistTaskId",
                table: "RevisionChecklistTaskMessages",
                column: "RevisionChecklistTaskId",
                principalTable: "RevisionChecklistTasks",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Both new foreign keys and the index depend on the section column, so they are
            // dropped before the column itself.
            migrationBuilder.DropForeignKey(
                name: "FK_RevisionChecklistTaskMessages_RevisionChecklistSections_RevisionChecklistSectionId",
                table: "RevisionChecklistTaskMessages");

            migrationBuilder.DropForeignKey(
                name: "FK_RevisionChecklistTaskMessages_RevisionChecklistTasks_RevisionChecklistTaskId",
                table: "RevisionChecklistTaskMessages");

            migrationBuilder.DropIndex(
                name: "IX_RevisionChecklistTaskMessages_RevisionChecklistSectionId",
                table: "RevisionChecklistTaskMessages");

            // Dropping the column discards the backfilled section values, which the task link
            // alone must recover. The next step succeeds only if every message still has a task
            // id, since nulls allowed by Up would violate NOT NULL.
            migrationBuilder.DropColumn(
                name: "RevisionChecklistSectionId",
                table: "RevisionChecklistTaskMessages");

            // Restore RevisionChecklistTaskId back to NOT NULL.
            migrationBuilder.AlterColumn<int>(
                name: "RevisionChecklistTaskId",
                table: "RevisionChecklistTaskMessages",
                type: "int",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "int",
                oldNullable: true);

            // Restore the Cascade leaf FK.
            migrationBuilder.AddForeignKey(
                name: "FK_RevisionChecklistTaskEntries_RevisionChecklistTasks_RevisionChecklistTaskId",
                table: "RevisionChecklistTaskMessages",
                column: "RevisionChecklistTaskId",
                principalTable: "RevisionChecklistTasks",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }
    }
}
