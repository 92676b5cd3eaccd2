#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using BririNia.Persistence.Model;


#nullable disable

namespace BririNia.Persistence.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(CertContext))]
    [Migration("20260819082754_LockFiveYearTemplateSections")]
    public partial class LockFiveYearTemplateSections : Migration
    {
      
    }
}
