using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace BririNia.Persistence.Migrations
{
    [DbContext(typeof(CertContext))]
    [Migration("20260819084035_AddRevisionChecklistTaskApprovalSignatures")]
    public partial class AddRevisionChecklistTaskApprovalSignatures : Migration
    {
    }
}
