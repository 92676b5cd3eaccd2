#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace BririNia.Persistence.Migrations;

/// <inheritdoc />
[Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(BririNia.Persistence.Model.CertContext))]
[Microsoft.EntityFrameworkCore.Migrations.Migration("20260602073532_AddTemplateTaskIsInternal")]
public partial class AddTemplateTaskIsInternal : Migration {
	/// <inheritdoc />
	protected override void Up(MigrationBuilder migrationBuilder) {
		// Because the column is non-nullable, the false default is what lets it be added to a
		// table that already holds rows: every existing row, including any whose Id is not listed
		// below, starts as false. The bit type is how SQL Server stores a bool.
		migrationBuilder.AddColumn<bool>(
			name: @"IsInternal",
			table: @"RevisionChecklistTemplateTasks",
			type: @"bit",
			nullable: false,
			defaultValue: false);

		// Each update matches one row by its Id key. Id 183 is set to false, the value it already
		// got from the column default, so this statement leaves the row unchanged.
		migrationBuilder.UpdateData(
			table: @"RevisionChecklistTemplateTasks",
			keyColumn: @"Id",
			keyValue: 183,
			column: @"IsInternal",
			value: false);

		// Ids 184 to 189 are marked true, one statement per row.
		migrationBuilder.UpdateData(
			table: @"RevisionChecklistTemplateTasks",
			keyColumn: @"Id",
			keyValue: 184,
			column: @"IsInternal",
			value: true);

		migrationBuilder.UpdateData(
			table: @"RevisionChecklistTemplateTasks",
			keyColumn: @"Id",
			keyValue: 185,
			column: @"IsInternal",
			value: true);

		migrationBuilder.UpdateData(
			table: @"RevisionChecklistTemplateTasks",
			keyColumn: @"Id",
			keyValue: 186,
			column: @"IsInternal",
			value: true);

		migrationBuilder.UpdateData(
			table: @"RevisionChecklistTemplateTasks",
			keyColumn: @"Id",
			keyValue: 187,
			column: @"IsInternal",
			value: true);

		migrationBuilder.UpdateData(
			table: @"RevisionChecklistTemplateTasks",
			keyColumn: @"Id",
			keyValue: 188,
			column: @"IsInternal",
			value: true);

		migrationBuilder.UpdateData(
			table: @"RevisionChecklistTemplateTasks",
			keyColumn: @"Id",
			keyValue: 189,
			column: @"IsInternal",
			value: true);

		// Id 190 is the only other row kept at false, so of the 32 rows touched, just 183 and 190
		// end up false.
		migrationBuilder.UpdateData(
			table: @"RevisionChecklistTemplateTasks",
			keyColumn: @"Id",
			keyValue: 190,
			column: @"IsInternal",
			value: false);

		// From Id 191 on, every row through 214 is set to true, giving 30 true rows in all.
		migrationBuilder.UpdateData(
			table: @"RevisionChecklistTemplateTasks",
			keyColumn: @"Id",
			keyValue: 191,
			column: @"IsInternal",
			value: true);

		migrationBuilder.UpdateData(
			table: @"RevisionChecklistTemplateTasks",
			keyColumn: @"Id",
			keyValue: 192,
			column: @"IsInternal",
			value: true);

		migrationBuilder.UpdateData(
			table: @"RevisionChecklistTemplateTasks",
			keyColumn: @"Id",
			keyValue: 193,
			column: @"IsInternal",
			value: true);

		migrationBuilder.UpdateData(
			table: @"RevisionChecklistTemplateTasks",
			keyColumn: @"Id",
			keyValue: 194,
			column: @"IsInternal",
			value: true);

		migrationBuilder.UpdateData(
			table: @"RevisionChecklistTemplateTasks",
			keyColumn: @"Id",
			keyValue: 195,
			column: @"IsInternal",
			value: true);

		migrationBuilder.UpdateData(
			table: @"RevisionChecklistTemplateTasks",
			keyColumn: @"Id",
			keyValue: 196,
			column: @"IsInternal",
			value: true);

		migrationBuilder.UpdateData(
			table: @"RevisionChecklistTemplateTasks",
			keyColumn: @"Id",
			keyValue: 197,
			column: @"IsInternal",
			value: true);

		migrationBuilder.UpdateData(
			table: @"RevisionChecklistTemplateTasks",
			keyColumn: @"Id",
			keyValue: 198,
			column: @"IsInternal",
			value: true);

		migrationBuilder.UpdateData(
			table: @"RevisionChecklistTemplateTasks",
			keyColumn: @"Id",
			keyValue: 199,
			column: @"IsInternal",
			value: true);

		migrationBuilder.UpdateData(
			table: @"RevisionChecklistTemplateTasks",
			keyColumn: @"Id",
			keyValue: 200,
			column: @"IsInternal",
			value: true);

		migrationBuilder.UpdateData(
			table: @"RevisionChecklistTemplateTasks",
			keyColumn: @"Id",
			keyValue: 201,
			column: @"IsInternal",
			value: true);

		migrationBuilder.UpdateData(
			table: @"RevisionChecklistTemplateTasks",
			keyColumn: @"Id",
			keyValue: 202,
			column: @"IsInternal",
			value: true);

		migrationBuilder.UpdateData(
			table: @"RevisionChecklistTemplateTasks",
			keyColumn: @"Id",
			keyValue: 203,
			column: @"IsInternal",
			value: true);

		migrationBuilder.UpdateData(
			table: @"RevisionChecklistTemplateTasks",
			keyColumn: @"Id",
			keyValue: 204,
			column: @"IsInternal",
			value: true);

		migrationBuilder.UpdateData(
			table: @"RevisionChecklistTemplateTasks",
			keyColumn: @"Id",
			keyValue: 205,
			column: @"IsInternal",
			value: true);

		migrationBuilder.UpdateData(
			table: @"RevisionChecklistTemplateTasks",
			keyColumn: @"Id",
			keyValue: 206,
			column: @"IsInternal",
			value: true);

		migrationBuilder.UpdateData(
			table: @"RevisionChecklistTemplateTasks",
			keyColumn: @"Id",
			keyValue: 207,
			column: @"IsInternal",
			value: true);

		migrationBuilder.UpdateData(
			table: @"RevisionChecklistTemplateTasks",
			keyColumn: @"Id",
			keyValue: 208,
			column: @"IsInternal",
			value: true);

		migrationBuilder.UpdateData(
			table: @"RevisionChecklistTemplateTasks",
			keyColumn: @"Id",
			keyValue: 209,
			column: @"IsInternal",
			value: true);

		migrationBuilder.UpdateData(
			table: @"RevisionChecklistTemplateTasks",
			keyColumn: @"Id",
			keyValue: 210,
			column: @"IsInternal",
			value: true);

		migrationBuilder.UpdateData(
			table: @"RevisionChecklistTemplateTasks",
			keyColumn: @"Id",
			keyValue: 211,
			column: @"IsInternal",
			value: true);

		migrationBuilder.UpdateData(
			table: @"RevisionChecklistTemplateTasks",
			keyColumn: @"Id",
			keyValue: 212,
			column: @"IsInternal",
			value: true);

		migrationBuilder.UpdateData(
			table: @"RevisionChecklistTemplateTasks",
			keyColumn: @"Id",
			keyValue: 213,
			column: @"IsInternal",
			value: true);

		// Id 214 is the last row updated, so any rows with higher Ids keep the default false.
		migrationBuilder.UpdateData(
			table: @"RevisionChecklistTemplateTasks",
			keyColumn: @"Id",
			keyValue: 214,
			column: @"IsInternal",
			value: true);
	}

	/// <inheritdoc />
	protected override void Down(MigrationBuilder migrationBuilder) {
		// Dropping the column removes the flags with it, so no update is needed to undo the values
		// set in Up. Applying Up again rebuilds them from the statements above.
		migrationBuilder.DropColumn(
			name: @"IsInternal",
			table: @"RevisionChecklistTemplateTasks");
	}
}
