/*
 * Moves the schema from the note/entry naming to the message naming in place, keeping existing
 * rows. Up works in three phases. It first removes each foreign key and index on UserNotifications
 * whose name embeds an old name, and renames the two link columns. Next it renames the two tables
 * and their own indexes. Last, it rewrites the stored notification Type strings and rebuilds the
 * dropped indexes and keys under the new names. Down runs the same steps back, but finishes the
 * portfolio link completely before touching the checklist link.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace BririNia.Persistence.Migrations
{
    /// <summary>
    /// Renames the revision portfolio notes and checklist task entries to messages:
    /// • ProductApprovalRevisionPortfolioNote -> ProductApprovalRevisionPortfolioMessage
    /// • RevisionChecklistTaskEntry           -> RevisionChecklistTaskMessage
    /// The matching FKs/indexes are renamed so EF stays in step
    /// without recreating the whole schema.
    /// </summary>
    [DbContext(typeof(BririNia.Persistence.Model.CertContext))]
    [Migration("20260511100000_RenameNoteToMessage")]
    public partial class RenameNoteToMessage : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The foreign key goes first because its name embeds both the old table and the old
            // column name; it is rebuilt at the end under the new names rather than renamed.
            migrationBuilder.DropForeignKey(
                name: "FK_UserNotifications_ProductApprovalRevisionPortfolioNotes_RevisionPortfolioNoteId",
                table: "UserNotifications");

            // These three indexes are dropped rather than renamed and recreated after the Type
            // rewrite; the third is the unique filtered index whose key includes Type.
            migrationBuilder.DropIndex(
                name: "IX_UserNotifications_RevisionPortfolioNoteId",
                table: "UserNotifications");

            migrationBuilder.DropIndex(
                name: "IX_UserNotifications_ProductApprovalId_RevisionPortfolioNoteId",
                table: "UserNotifications");

            migrationBuilder.DropIndex(
                name: "IX_UserNotifications_RecipientEmployeeId_Type_RevisionPortfolioNoteId",
                table: "UserNotifications");

            // Renaming keeps the column's values, so every existing link to a portfolio row
            // survives; only the constraints around it were removed.
            migrationBuilder.RenameColumn(
                name: "RevisionPortfolioNoteId",
                table: "UserNotifications",
                newName: "RevisionPortfolioMessageId");

            // Same teardown for the checklist link, which has only two indexes here: there is no
            // ProductApprovalId composite index for this column.
            migrationBuilder.DropForeignKey(
                name: "FK_UserNotifications_RevisionChecklistTaskEntries_RevisionChecklistTaskEntryId",
                table: "UserNotifications");

            migrationBuilder.DropIndex(
                name: "IX_UserNotifications_RevisionChecklistTaskEntryId",
                table: "UserNotifications");

            migrationBuilder.DropIndex(
                name: "IX_UserNotifications_RecipientEmployeeId_Type_RevisionChecklistTaskEntryId",
                table: "UserNotifications");

            migrationBuilder.RenameColumn(
                name: "RevisionChecklistTaskEntryId",
                table: "UserNotifications",
                newName: "RevisionChecklistTaskMessageId");

            // The table renames come only after both link columns are free of foreign keys that
            // name the old tables.
            migrationBuilder.RenameTable(
                name: "RevisionChecklistTaskEntries",
                newName: "RevisionChecklistTaskMessages");

            // The table argument names the table as it exists after the rename just above, so this
            // step depends on running after it.
            migrationBuilder.RenameIndex(
                name: "IX_RevisionChecklistTaskEntries_RevisionChecklistTaskId",
                newName: "IX_RevisionChecklistTaskMessages_RevisionChecklistTaskId",
                table: "RevisionChecklistTaskMessages");

            // The portfolio table's own two indexes are renamed in place rather than dropped,
            // since no column they cover changes name.
            migrationBuilder.RenameTable(
                name: "ProductApprovalRevisionPortfolioNotes",
                newName: "ProductApprovalRevisionPortfolioMessages");

            migrationBuilder.RenameIndex(
                name: "IX_ProductApprovalRevisionPortfolioNotes_ProductApprovalId_CreatedAt",
                newName: "IX_ProductApprovalRevisionPortfolioMessages_ProductApprovalId_CreatedAt",
                table: "ProductApprovalRevisionPortfolioMessages");

            migrationBuilder.RenameIndex(
                name: "IX_ProductApprovalRevisionPortfolioNotes_AuthorEmployeeId",
                newName: "IX_ProductApprovalRevisionPortfolioMessages_AuthorEmployeeId",
                table: "ProductApprovalRevisionPortfolioMessages");

            // Notification rows store their kind as text in Type, so stored values are rewritten
            // to the new names; the WHERE clause matches the exact string, leaving rows of any
            // other Type untouched.
            migrationBuilder.Sql(@"UPDATE UserNotifications
SET Type = 'RevisionPortfolioMessage'
WHERE Type = 'RevisionPortfolioNote'");

            // The checklist kind maps 'RevisionChecklistEntry' to 'RevisionChecklistMessage',
            // without the word Task that appears in the table and column names.
            migrationBuilder.Sql(@"UPDATE UserNotifications
SET Type = 'RevisionChecklistMessage'
WHERE Type = 'RevisionChecklistEntry'");

            // Index rebuilding starts only after both Type rewrites, so the unique indexes below
            // are built over the rewritten values.
            migrationBuilder.CreateIndex(
                name: "IX_UserNotifications_RevisionPortfolioMessageId",
                table: "UserNotifications",
                column: "RevisionPortfolioMessageId");

            migrationBuilder.CreateIndex(
                name: "IX_UserNotifications_ProductApprovalId_RevisionPortfolioMessageId",
                table: "UserNotifications",
                columns: new[] { "ProductApprovalId", "RevisionPortfolioMessageId" });

            // Unique only among rows whose portfolio link is set, because the filter excludes rows
            // with a null RevisionPortfolioMessageId. Example: two rows for recipient 5, Type
            // 'RevisionPortfolioMessage' and message 9 violate it. Two such rows with a null
            // message id do not.
            migrationBuilder.CreateIndex(
                name: "IX_UserNotifications_RecipientEmployeeId_Type_RevisionPortfolioMessageId",
                table: "UserNotifications",
                columns: new[] { "RecipientEmployeeId", "Type", "RevisionPortfolioMessageId" },
                unique: true,
                filter: "[RevisionPortfolioMessageId] IS NOT NULL");

            // The key is recreated after its column and the principal table both carry their new
            // names; no onDelete argument is passed, so the builder's default referential action
            // applies.
            migrationBuilder.AddForeignKey(
                name: "FK_UserNotifications_ProductApprovalRevisionPortfolioMessages_RevisionPortfolioMessageId",
                table: "UserNotifications",
                column: "RevisionPortfolioMessageId",
                principalTable: "ProductApprovalRevisionPortfolioMessages",
                principalColumn: "Id");

            migrationBuilder.CreateIndex(
                name: "IX_UserNotifications_RevisionChecklistTaskMessageId",
                table: "UserNotifications",
                column: "RevisionChecklistTaskMessageId");

            // Same filtered uniqueness rule as the portfolio index, keyed on the checklist message
            // link instead.
            migrationBuilder.CreateIndex(
                name: "IX_UserNotifications_RecipientEmployeeId_Type_RevisionChecklistTaskMessageId",
                table: "UserNotifications",
                columns: new[] { "RecipientEmployeeId", "Type", "RevisionChecklistTaskMessageId" },
                unique: true,
                filter: "[RevisionChecklistTaskMessageId] IS NOT NULL");

            migrationBuilder.AddForeignKey(
                name: "FK_UserNotifications_RevisionChecklistTaskMessages_RevisionChecklistTaskMessageId",
                table: "UserNotifications",
                column: "RevisionChecklistTaskMessageId",
                principalTable: "RevisionChecklistTaskMessages",
                principalColumn: "Id");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down reverses the portfolio link first and fully, in the same drop, rename, rewrite
            // and rebuild order that Up uses.
            migrationBuilder.DropForeignKey(
                name: "FK_UserNotifications_ProductApprovalRevisionPortfolioMessages_RevisionPortfolioMessageId",
                table: "UserNotifications");

            migrationBuilder.DropIndex(
                name: "IX_UserNotifications_RevisionPortfolioMessageId",
                table: "UserNotifications");

            migrationBuilder.DropIndex(
                name: "IX_UserNotifications_ProductApprovalId_RevisionPortfolioMessageId",
                table: "UserNotifications");

            migrationBuilder.DropIndex(
                name: "IX_UserNotifications_RecipientEmployeeId_Type_RevisionPortfolioMessageId",
                table: "UserNotifications");

            migrationBuilder.RenameColumn(
                name: "RevisionPortfolioMessageId",
                table: "UserNotifications",
                newName: "RevisionPortfolioNoteId");

            // The table is renamed back after the column so that the key recreated below can
            // reference both by their old names.
            migrationBuilder.RenameTable(
                name: "ProductApprovalRevisionPortfolioMessages",
                newName: "ProductApprovalRevisionPortfolioNotes");

            // As in Up, the table argument uses the name produced by the preceding table rename.
            migrationBuilder.RenameIndex(
                name: "IX_ProductApprovalRevisionPortfolioMessages_ProductApprovalId_CreatedAt",
                newName: "IX_ProductApprovalRevisionPortfolioNotes_ProductApprovalId_CreatedAt",
                table: "ProductApprovalRevisionPortfolioNotes");

            migrationBuilder.RenameIndex(
                name: "IX_ProductApprovalRevisionPortfolioMessages_AuthorEmployeeId",
                newName: "IX_ProductApprovalRevisionPortfolioNotes_AuthorEmployeeId",
                table: "ProductApprovalRevisionPortfolioNotes");

            // Both Type rewrites run here, before the checklist constraints are dropped. So the
            // unique index on RecipientEmployeeId, Type and RevisionChecklistTaskMessageId is
            // still in place while the checklist values change.
            migrationBuilder.Sql(@"UPDATE UserNotifications
SET Type = 'RevisionPortfolioNote'
WHERE Type = 'RevisionPortfolioMessage'");

            migrationBuilder.Sql(@"UPDATE UserNotifications
SET Type = 'RevisionChecklistEntry'
WHERE Type = 'RevisionChecklistMessage'");

            migrationBuilder.CreateIndex(
                name: "IX_UserNotifications_RevisionPortfolioNoteId",
                table: "UserNotifications",
                column: "RevisionPortfolioNoteId");

            migrationBuilder.CreateIndex(
                name: "IX_UserNotifications_ProductApprovalId_RevisionPortfolioNoteId",
                table: "UserNotifications",
                columns: new[] { "ProductApprovalId", "RevisionPortfolioNoteId" });

            // Built after the Type values are restored, so uniqueness is checked against
            // 'RevisionPortfolioNote' rather than the message value.
            migrationBuilder.CreateIndex(
                name: "IX_UserNotifications_RecipientEmployeeId_Type_RevisionPortfolioNoteId",
                table: "UserNotifications",
                columns: new[] { "RecipientEmployeeId", "Type", "RevisionPortfolioNoteId" },
                unique: true,
                filter: "[RevisionPortfolioNoteId] IS NOT NULL");

            migrationBuilder.AddForeignKey(
                name: "FK_UserNotifications_ProductApprovalRevisionPortfolioNotes_RevisionPortfolioNoteId",
                table: "UserNotifications",
                column: "RevisionPortfolioNoteId",
                principalTable: "ProductApprovalRevisionPortfolioNotes",
                principalColumn: "Id");

            // The checklist link is reversed only now, after the portfolio key has been rebuilt;
            // its Type values were already restored above.
            migrationBuilder.DropForeignKey(
                name: "FK_UserNotifications_RevisionChecklistTaskMessages_RevisionChecklistTaskMessageId",
                table: "UserNotifications");

            migrationBuilder.DropIndex(
                name: "IX_UserNotifications_RevisionChecklistTaskMessageId",
                table: "UserNotifications");

            migrationBuilder.DropIndex(
                name: "IX_UserNotifications_RecipientEmployeeId_Type_RevisionChecklistTaskMessageId",
                table: "UserNotifications");

            migrationBuilder.RenameColumn(
                name: "RevisionChecklistTaskMessageId",
                table: "UserNotifications",
                newName: "RevisionChecklistTaskEntryId");

            migrationBuilder.RenameTable(
                name: "RevisionChecklistTaskMessages",
                newName: "RevisionChecklistTaskEntries");

            // Again the table argument relies on the table rename just before it having run.
            migrationBuilder.RenameIndex(
                name: "IX_RevisionChecklistTaskMessages_RevisionChecklistTaskId",
                newName: "IX_RevisionChecklistTaskEntries_RevisionChecklistTaskId",
                table: "RevisionChecklistTaskEntries");

            migrationBuilder.CreateIndex(
                name: "IX_UserNotifications_RevisionChecklistTaskEntryId",
                table: "UserNotifications",
                column: "RevisionChecklistTaskEntryId");

            migrationBuilder.CreateIndex(
                name: "IX_UserNotifications_RecipientEmployeeId_Type_RevisionChecklistTaskEntryId",
                table: "UserNotifications",
                columns: new[] { "RecipientEmployeeId", "Type", "RevisionChecklistTaskEntryId" },
                unique: true,
                filter: "[RevisionChecklistTaskEntryId] IS NOT NULL");

            // The last step restores the original checklist key, after which the table, column,
            // index and key names match those Up started from.
            migrationBuilder.AddForeignKey(
                name: "FK_UserNotifications_RevisionChecklistTaskEntries_RevisionChecklistTaskEntryId",
                table: "UserNotifications",
                column: "RevisionChecklistTaskEntryId",
                principalTable: "RevisionChecklistTaskEntries",
                principalColumn: "Id");
        }
    }
}
