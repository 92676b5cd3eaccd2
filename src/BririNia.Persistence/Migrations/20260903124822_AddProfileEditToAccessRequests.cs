#nullable disable
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
namespace BririNia.Persistence.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(CertContext))]
    [Migration("20260903124822_AddProfileEditToAccessRequests")]
    public partial class AddProfileEditToAccessRequests : Migration
    {
    }
}
