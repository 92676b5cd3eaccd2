namespace BririNia.Persistence.Migrations
{
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;
    using Microsoft.EntityFrameworkCore.Migrations.Operations.Builders;
    using System.Text.Json;

    [DbContext (typeof (BririNia.Persistence.Model.CertContext))]
    [Migration ("20260805115237_EmailTemplatesPhase1")]
    public partial class EmailTemplatesPhase1 : Migration {
    }
}
