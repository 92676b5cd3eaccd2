/*
 * Switches the DisplayName column of EmailTemplateMappings rows between Norwegian and English
 * texts, both taken from one shared translation table. Up writes the Norwegian text to each row
 * matched by its Key, and Down writes the English text back. Both directions stay in step as long
 * as edits go only into that table.
 */
namespace BririNia.Persistence.Migrations;

using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

/// <summary>
/// Renames the English email template display names to their Norwegian translations.
/// </summary>
[DbContext(typeof(CertContext))]
[Migration("20260827135222_TranslateEmailTemplateDisplayNamesToNorwegian")]
public partial class TranslateEmailTemplateDisplayNamesToNorwegian : Migration
{
    /// <summary>
    /// Each entry holds the template key, the text Up sets and the text Down restores. Both methods
    /// read this same array, so adding or removing an entry changes both directions together. The
    /// order of entries only decides the order of the generated updates.
    /// </summary>
    private static readonly (string TemplateKey, string Norwegian, string English)[] Translations =
    [
        ("TechnicalApprovalNineMonth", "Teknisk Godkjenning - Ni måneder", "Technical Approval - Nine month"),
        ("TechnicalApprovalReminder", "Teknisk Godkjenning - Påminnelse", "Technical Approval - Reminder"),
        ("TechnicalApprovalExpired", "Teknisk Godkjenning - Utløpt", "Technical Approval - Today"),
        ("PersonApprovalRenewal", "Personsertifikat - Fornyelse", "Person Approval - Renewal"),
        ("PersonApprovalMissingInvoice", "Personsertifikat - Manglende faktura", "Person Approval - Missing invoice"),
        ("PersonApprovalExpired", "Personsertifikat - Utløpt", "Person Approval - Expired"),
        ("PersonApprovalMidtermReporting", "Personsertifikat - Midtveisrapportering", "Person Approval - Midterm reporting"),
        ("CprCertificateRenewal", "CPR-sertifikat - Fornyelse", "CPR Certificate - Renewal"),
        ("CprCertificateReminder", "CPR-sertifikat - Påminnelse", "CPR Certificate - Reminder"),
        ("CprCertificateExpired", "CPR-sertifikat - Utløpt", "CPR Certificate - Expired"),
        ("CprCertificateInternalRevision", "CPR-sertifikat - Internt revisjonsvarsel", "CPR Certificate - Internal revision notice"),
        ("ProductCertificateSanitaryRenewal", "Produktsertifikat (Sanitær) - Fornyelse", "Product Certificate (Sanitary) - Renewal"),
        ("ProductCertificateOtherRenewal", "Produktsertifikat (Annet/Stige) - Fornyelse", "Product Certificate (Other/Ladder) - Renewal"),
        ("ProductCertificateLadderReminder", "Produktsertifikat (Stige) - Påminnelse", "Product Certificate (Ladder) - Reminder"),
        ("ProductCertificateSanitaryExpired", "Produktsertifikat (Sanitær) - Utløpt", "Product Certificate (Sanitary) - Expired"),
        ("ProductCertificateLadderExpired", "Produktsertifikat (Stige) - Utløpt", "Product Certificate (Ladder) - Expired"),
        ("ProductCertificateOtherExpired", "Produktsertifikat (Annet) - Utløpt", "Product Certificate (Other) - Expired"),
        ("ProductCertificateInternalRevision", "Produktsertifikat - Internt revisjonsvarsel", "Product Certificate - Internal revision notice"),
        ("EnvironmentCertificateRenewal", "Miljøsertifikat - Fornyelse", "Environmental Certificate - Renewal"),
        ("EnvironmentCertificateExpired", "Miljøsertifikat - Utløpt", "Environmental Certificate - Expired"),
        ("EnvironmentCertificateInternalRevision", "Miljøsertifikat - Internt revisjonsvarsel", "Environmental Certificate - Internal revision notice"),
        ("TechnicalApprovalInternalRevision", "Teknisk Godkjenning - Internt revisjonsvarsel", "Technical Approval - Internal revision notice"),
    ];

    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // The English element is discarded, since only the key and the Norwegian text are needed
        // here.
        foreach (var (key, newName, _) in Translations)
        {
            // Each call adds one update operation that sets DisplayName on the row whose Key
            // equals the given key. For example, the first entry sets the row keyed
            // TechnicalApprovalNineMonth to "Teknisk Godkjenning - Ni måneder".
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
        // Down writes the third element, the English text recorded in the table. A row gets that
        // text back even if it held a different value before Up ran.
        foreach (var (key, _, oldName) in Translations)
        {
            // Uses the same table, key column and target column as Up, so only the written value
            // differs.
            migrationBuilder.UpdateData(
                table: "EmailTemplateMappings",
                keyColumn: "Key",
                keyValue: key,
                column: "DisplayName",
                value: oldName);
        }
    }
}
