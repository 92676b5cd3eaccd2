using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace BririNia.Persistence.Migrations;

[DbContext(typeof(Model.CertContext))]
[Migration("20260617055748_AddSectionIsNotRelevant")]
public partial class AddSectionIsNotRelevant : Migration;
