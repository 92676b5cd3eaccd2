using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace BririNia.Persistence.Migrations
{
    /// <summary>
    /// Renames the Note entity to Message, including:
    /// - Renaming the table from Notes to Messages
    /// - Renaming the NoteType column to MessageType
    /// - Renaming RecordsIsNote to IsAssociatedItemMessage
    /// </summary>
    [DbContext(typeof(CertContext))]
    [Migration("20260511100000_RenameNoteToMessage")]
    public partial class RenameNoteToMessage : Migration
    {
        /// <summary>
        /// Renames keep existing rows and values, unlike a drop and re-add. The table is renamed
        /// first, so every later step must name "Messages". Renaming a table does not rename its
        /// indexes, so the old index is still called IX_Notes_… and is dropped and rebuilt under
        /// the new name, on the same IsCurrent and SourceId columns.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Rename the Notes table to Messages
            migrationBuilder.RenameTable(
                name: "Notes",
                newName: "Messages");

            // Rename the NoteType column to MessageType
            migrationBuilder.RenameColumn(
                name: "NoteType",
                table: "Messages",
                newName: "MessageType");

            // Rename the RecordsIsNote column to IsAssociatedItemMessage
            migrationBuilder.RenameColumn(
                name: "RecordsIsNote",
                table: "Messages",
                newName: "IsAssociatedItemMessage");

            // Drop old index
            migrationBuilder.DropIndex(
                name: "IX_Notes_IsCurrent_SourceId",
                table: "Messages");

            // Create new indexes with updated names
            migrationBuilder.CreateIndex(
                name: "IX_Messages_IsCurrent_SourceId",
                table: "Messages",
                columns: ["IsCurrent", "SourceId"]);
        }

        /// <summary>
        /// This mirrors Up. The new index is dropped while the table is still "Messages". The
        /// original index is recreated only after the table is renamed back, so it must target
        /// "Notes".
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Drop new index
            migrationBuilder.DropIndex(
                name: "IX_Messages_IsCurrent_SourceId",
                table: "Messages");

            // Restore the RecordsIsNote column
            migrationBuilder.RenameColumn(
                name: "IsAssociatedItemMessage",
                table: "Messages",
                newName: "RecordsIsNote");

            // Restore the NoteType column
            migrationBuilder.RenameColumn(
                name: "MessageType",
                table: "Messages",
                newName: "NoteType");

            // Rename the Messages table back to Notes
            migrationBuilder.RenameTable(
                name: "Messages",
                newName: "Notes");

            // Recreate original indexes
            migrationBuilder.CreateIndex(
                name: "IX_Notes_IsCurrent_SourceId",
                table: "Notes",
                columns: new[] { "IsCurrent", "SourceId" });
        }
    }
}
