/*
 * Names the company a person moves from and the one they move to; both ids are optional.
 */
namespace BririNia.Application.Features.Persons;

public class MovePersonCompanyDto
{
    public int? FromCompanyId { get; set; }
    public int? ToCompanyId { get; set; }
}
