/*
 * A single check of whether a person with the given id exists.
 */
namespace BririNia.Application.Features.Persons;

public interface IPersonMutationFacts
{
    Task<bool> PersonExistsAsync(int id, CancellationToken cancellationToken = default);
}
