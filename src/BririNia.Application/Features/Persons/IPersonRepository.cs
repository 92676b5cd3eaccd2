/*
 * Person writes. Create and update return PersonMutation around PersonDto, delete returns a bool,
 * and a company move has its own result type.
 */
namespace BririNia.Application.Features.Persons;

public interface IPersonRepository
{
    Task<PersonMutation<PersonDto>> CreatePersonAsync(PersonCreateDto personDto, CancellationToken cancellationToken = default);
    Task<PersonMutation<PersonDto>> UpdatePersonAsync(int id, PersonUpdateDto personDto, CancellationToken cancellationToken = default);
    Task<bool> DeletePersonAsync(int id, CancellationToken cancellationToken = default);
    /// <summary>
    /// The only method here whose cancellation token has no default.
    /// </summary>
    Task<PersonCompanyMoveResult> MovePersonCompanyAsync(int id, MovePersonCompanyDto moveDto, CancellationToken cancellationToken);
}
