using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace BririNia.Persistence.Migrations
{
    public partial class EmailTemplatesSubjectPhase2 : Migration
    {
    }
}
