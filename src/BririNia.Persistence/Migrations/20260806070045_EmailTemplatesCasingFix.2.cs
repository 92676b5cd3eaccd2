using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace BririNia.Persistence.Migrations
{
    [DbContext(typeof(BririNia.Persistence.Model.CertContext))]
    [Migration("20260806070045_EmailTemplatesCasingFix")]
    public partial class EmailTemplatesCasingFix : Migration
    {
    }
}
