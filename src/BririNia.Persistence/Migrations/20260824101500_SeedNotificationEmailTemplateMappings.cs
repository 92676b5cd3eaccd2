/*
 * Seeds fifteen rows, ids 7 through 21, into the EmailTemplateMappings table of the CertContext
 * database, and removes exactly those ids again on rollback. Each row links a lookup key to a
 * SendGrid template id, a version id and a subject format that contains a {0} placeholder. Up and
 * Down must keep the same id range, or a rollback will leave rows behind or delete rows this
 * migration never added.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace BririNia.Persistence.Migrations
{
    [DbContext(typeof(BririNia.Persistence.Model.CertContext))]
    [Migration("20260824101500_SeedNotificationEmailTemplateMappings")]
    public partial class SeedNotificationEmailTemplateMappings : Migration
    {
        /// <summary>
        /// Inserts all fifteen rows in one InsertData call. The ids are given explicitly, so
        /// applying this against a table that already holds any id from 7 to 21 collides on the key
        /// column that Down deletes by.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Values in each row match the columns array by position: Id, Key, DisplayName,
            // SendgridTemplateId, SendgridVersionId, Subject. A seventh value in a row, or columns
            // given in a different order, would misalign the data. The renewal, reminder and
            // expired subjects join two language forms with a slash and repeat {0} in each half.
            // The internal revision subjects use a single form with one {0}.
            migrationBuilder.InsertData(
                table: "EmailTemplateMappings",
                columns: new[] { "Id", "Key", "DisplayName", "SendgridTemplateId", "SendgridVersionId", "Subject" },
                values: new object[,]
                {
                    // CPR certificate renewal / reminder / expired
                    { 7, "CprCertificateRenewal", "CPR Certificate - Renewal", "d-2c490abf554f41e38d610153c93b7a90", "2731277b-20e7-4375-aed0-261ab45f509a", "CPR-sertifikat {0} / CPR certificate {0}" },
                    { 8, "CprCertificateReminder", "CPR Certificate - Reminder", "d-d420169b706b4b40be83e8bc63931e96", "06b060cf-2423-47b2-8216-ee420db8f7d7", "CPR-sertifikat {0} / CPR certificate {0}" },
                    { 9, "CprCertificateExpired", "CPR Certificate - Expired", "d-af3abaddd74c4fd1a2ca6d7309ba5668", "6d6d1575-8656-4461-8e36-2ac6e9a4f578", "CPR-sertifikat {0} / CPR certificate {0}" },

                    // Product certificate renewal / reminder / expired
                    { 10, "ProductCertificateSanitaryRenewal", "Product Certificate (Sanitary) - Renewal", "d-c99254e92d974322915c08f960aec7d3", "dae20ef4-4605-4739-867d-be66df77a396", "IXVINEX Produktsertifikat {0} / IXVINEX Product Certificate {0}" },
                    { 11, "ProductCertificateOtherRenewal", "Product Certificate (Other/Ladder) - Renewal", "d-f0dd25dcc6014b9487ba6f48f2d15212", "0a06b410-0f81-4ec4-8d87-0bca43cec5d3", "IXVINEX Produktsertifikat {0} / IXVINEX Product Certificate {0}" },
                    { 12, "ProductCertificateLadderReminder", "Product Certificate (Ladder) - Reminder", "d-3ff6f2b859ab425a9949d1e14fc6df57", "6d8b4daa-9cd9-4f88-8bb3-392332b1c4b9", "IXVINEX Produktsertifikat {0} / IXVINEX Product Certificate {0}" },
                    { 13, "ProductCertificateSanitaryExpired", "Product Certificate (Sanitary) - Expired", "d-b37260387dc945ab8e97222b6d25867e", "ea271494-b742-4b95-ac73-6b957a8abd90", "IXVINEX Produktsertifikat {0} / IXVINEX Product Certificate {0}" },
                    { 14, "ProductCertificateLadderExpired", "Product Certificate (Ladder) - Expired", "d-fe31fc0c3bbf4358a47833315d0e4e2c", "983138de-fa59-4d1f-86e1-30804d97cb50", "IXVINEX Produktsertifikat {0} / IXVINEX Product Certificate {0}" },
                    { 15, "ProductCertificateOtherExpired", "Product Certificate (Other) - Expired", "d-7260c191e7094efcb9d1bb033584cd02", "41dd46ed-84ba-49ca-8278-fd1e7a44428a", "IXVINEX Produktsertifikat {0} / IXVINEX Product Certificate {0}" },

                    // Environmental certificate renewal / expired
                    { 16, "EnvironmentCertificateRenewal", "Environmental Certificate - Renewal", "d-6a0a86af6b7d458899a8c40bb959feeb", "ffe53858-55de-4639-83b1-afba31e89414", "Miljøsertifikat {0} / Environmental certificate {0}" },
                    { 17, "EnvironmentCertificateExpired", "Environmental Certificate - Expired", "d-a1958b30d2fe46c5bc6ef44fe0fec18f", "c7f2f387-d932-47f9-b6cf-596b19244756", "Miljøsertifikat {0} / Environmental certificate {0}" },

                    // Internal revision notifications
                    { 18, "TechnicalApprovalInternalRevision", "Technical Approval - Internal revision notice", "d-afc4a216a2c740d6a218dcfec856b57b", "e7815c2d-0767-488b-b847-cf9622432878", "IXVINEX Teknisk Godkjenning TG {0}" },
                    { 19, "CprCertificateInternalRevision", "CPR Certificate - Internal revision notice", "d-97c89ddf3e124562964fd36a0b141104", "3347ed0e-a576-4dd7-ab30-e1a1f36e30c0", "CPR-sertifikat {0}" },
                    { 20, "ProductCertificateInternalRevision", "Product Certificate - Internal revision notice", "d-2536c15ab8254ea792e5a8c5ac47f0f4", "7214ad61-6c2d-4da5-bf15-6e753f08c75f", "IXVINEX Produktsertifikat {0}" },
                    { 21, "EnvironmentCertificateInternalRevision", "Environmental Certificate - Internal revision notice", "d-8b42939ae3ab4086844e419e70dc8864", "4cc3f356-4664-4c98-9368-7a613f7ce374", "IXVINEX Miljøsertifikat {0}" },
                });
        }

        /// <summary>
        /// Undoes Up by deleting each seeded row by primary key, leaving rows with other ids in the
        /// table.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The bounds are inclusive, so id runs 7, 8, and so on up to 21, which gives fifteen
            // deletions, one for each row that Up inserts. If a row is added to or removed from
            // Up, both bounds must be updated to match.
            for (var id = 7; id <= 21; id++)
            {
                // Issues a separate delete for each id rather than one delete over the whole
                // range.
                migrationBuilder.DeleteData(
                    table: "EmailTemplateMappings",
                    keyColumn: "Id",
                    keyValue: id);
            }
        }
    }
}
