/*
 * Stores a person's photo bytes with a format string, or deletes the photo and returns a bool
 * result.
 */
namespace BririNia.Application.Features.Persons;

public interface IPersonPhotoRepository
{
    Task PublishPhotoAsync(int personId, byte[] photoBytes, string pictureFormat, CancellationToken cancellationToken);
    Task<bool> DeletePersonPhoto(int id, CancellationToken cancellationToken);
}
