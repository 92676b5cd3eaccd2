/*
 * An EF Core migration bound to CertContext that adds two approval signatures to each revision
 * checklist task: a timestamp and a signer name each for the project leader and the quality
 * assurer. Up adds the four nullable columns and Down drops the same four. The migration id sets
 * where this runs among the context's other migrations.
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
    [Migration("20260819084035_AddRevisionChecklistTaskApprovalSignatures")]
    public partial class AddRevisionChecklistTaskApprovalSignatures : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The columns are nullable, so existing rows need no default and read as null until
            // someone signs.
            migrationBuilder.AddColumn<DateTime>(
                name: "ProjectLeaderApprovedAt",
                table: "RevisionChecklistTasks",
                type: "datetime2",
                nullable: true);

            // The model's maxLength of 200 maps to nvarchar(200), which holds the signer's name.
            migrationBuilder.AddColumn<string>(
                name: "ProjectLeaderApprovedBy",
                table: "RevisionChecklistTasks",
                type: "nvarchar(200)",
                maxLength: 200,
                nullable: true);

            // The quality assurer's pair is stored separately from the project leader's, so each
            // approval can be set on its own.
            migrationBuilder.AddColumn<DateTime>(
                name: "QualityAssurerApprovedAt",
                table: "RevisionChecklistTasks",
                type: "datetime2",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "QualityAssurerApprovedBy",
                table: "RevisionChecklistTasks",
                type: "nvarchar(200)",
                maxLength: 200,
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping these columns discards any recorded approvals, so rolling back loses the
            // signature data.
            migrationBuilder.DropColumn(
                name: "ProjectLeaderApprovedAt",
                table: "RevisionChecklistTasks");

            migrationBuilder.DropColumn(
                name: "ProjectLeaderApprovedBy",
                table: "RevisionChecklistTasks");

            migrationBuilder.DropColumn(
                name: "QualityAssurerApprovedAt",
                table: "RevisionChecklistTasks");

            migrationBuilder.DropColumn(
                name: "QualityAssurerApprovedBy",
                table: "RevisionChecklistTasks");
        }
    }
}
