/*
 * Rewrites the DisplayName column of six EmailTemplateMappings rows, matched by their Key column,
 * from English to Norwegian text, and restores the English text on rollback. Up and Down both walk
 * the same Translations array, so a pair added there is applied and reverted together. Each entry
 * yields one UpdateData operation, and no other column is changed.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using BririNia.Persistence.Model;

#nullable disable

namespace BririNia.Persistence.Migrations;

/// <summary>
/// Translates seeded email-template display names to Norwegian. Only
/// DisplayName changes.
/// </summary>
[DbContext(typeof(CertContext))]
[Migration("20260827135222_TranslateEmailTemplateDisplayNamesToNorwegian")]
public partial class TranslateEmailTemplateDisplayNamesToNorwegian : Migration
{
    /// <summary>
    /// Display-name translations, keyed by template Key. NewName is written
    /// by Up, OldName is restored by Down.
    /// </summary>
    private static readonly (string Key, string NewName, string OldName)[] Translations =
    {
        ("CertificateValidationExpire",     "Validering av sertifikatutløp",      "Certificate expiry validation"),
        ("CertificateDelete",               "Sertifikat slettet",                 "Certificate deleted"),
        ("CertificateReplaced",             "Sertifikat erstattet",               "Certificate replaced"),
        ("CertificateUpdated",              "Sertifikat oppdatert",               "Certificate updated"),
        ("CertificateUpdateAssignment",     "Opplastingsoppgave for sertifikat",  "Certificate upload assignment"),
        ("ValidationCheckObligationTaken",  "Godkjenningsoppgave tatt av",        "Review obligation claimed"),
    };

    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Each entry emits one update that sets DisplayName to NewName on the row whose Key equals
        // the entry's key; OldName is ignored here.
        foreach (var (key, newName, _) in Translations)
        {
            migrationBuilder.UpdateData(
                table: "EmailTemplateMappings",
                keyColumn: "Key",
                keyValue: key,
                column: "DisplayName",
                value: newName);
        }
    }

    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Mirrors Up over the same keys, so after rollback each listed row holds its English
        // OldName, whatever Up wrote.
        foreach (var (key, _, oldName) in Translations)
        {
            migrationBuilder.UpdateData(
                table: "EmailTemplateMappings",
                keyColumn: "Key",
                keyValue: key,
                column: "DisplayName",
                value: oldName);
        }
    }
}
