using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace BririNia.Persistence.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(CertContext))]
    [Migration("20260819095644_LockFiveYearTemplateSectionsByTitle")]
    public partial class LockFiveYearTemplateSectionsByTitle : Migration
    {
    }
}
