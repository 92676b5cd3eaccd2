/*
 * Declares an EF Core migration class, with analyzer warnings CA1861 and MA0048 suppressed.
 */
#pragma warning disable CA1861, MA0048
namespace BririNia.Persistence.Migrations;

using Microsoft.EntityFrameworkCore.Migrations;

public partial class RefactorApplicantToPersonFK : Migration
{
    public RefactorApplicantToPersonFK(): base()
    {
    }
}
