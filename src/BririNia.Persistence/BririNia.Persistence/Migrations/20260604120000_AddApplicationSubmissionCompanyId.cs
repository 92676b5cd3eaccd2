using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace BririNia.Persistence.Migrations;

/// <summary>
/// Adds <c>CompanyId</c> to application submissions.
/// </summary>
public partial class AddApplicationSubmissionCompanyId : Migration
{
}
