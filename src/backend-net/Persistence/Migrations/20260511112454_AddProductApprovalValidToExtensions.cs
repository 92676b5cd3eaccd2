using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace BririNia.Persistence.Migrations
{
    [DbContext(typeof(BririNia.Persistence.Model.CertContext))]
    [Migration("20260511112454_AddProductApprovalValidToExtensions")]
    /// <inheritdoc />
    public partial class AddProductApprovalValidToExtensions : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
