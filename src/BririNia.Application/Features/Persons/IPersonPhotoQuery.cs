/*
 * Gets a person's photo by id, or returns null.
 */
namespace BririNia.Application.Features.Persons;

public interface IPersonPhotoQuery
{
    Task<PersonPictureVm?> GetPersonPhoto(int id, CancellationToken cancellationToken);
}
