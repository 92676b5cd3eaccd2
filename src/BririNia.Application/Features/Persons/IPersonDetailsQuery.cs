/*
 * Loads one person's details by id, or returns null.
 */
namespace BririNia.Application.Features.Persons;

public interface IPersonDetailsQuery
{
    Task<PersonDetailsDto?> GetPerson(int id, CancellationToken cancellationToken);
}
