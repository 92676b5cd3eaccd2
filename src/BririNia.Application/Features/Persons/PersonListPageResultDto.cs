/*
 * One page of person rows, with the total count and the page index and size used.
 */
namespace BririNia.Application.Features.Persons;

public class PersonListPageResultDto
{
    public List<PersonListPageDto> Rows { get; set; } = [];
    public int TotalCount { get; set; }
    public int PageIndex { get; set; }
    public int PageSize { get; set; }
}
