using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace BririNia.Persistence.Migrations
{
    [DbContext(typeof(global::BririNia.Persistence.Model.CertContext))]
    [Migration("20260515120000_MoveMessagesToSection")]
    public partial class MoveMessagesToSection : Migration
    {
        public MoveMessagesToSection()
        {
        }

    }
}
