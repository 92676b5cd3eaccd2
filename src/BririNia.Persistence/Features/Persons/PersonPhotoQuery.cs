/*
 * Reads a person's stored picture without change tracking and returns it Base64-encoded with its
 * format, or null when the person has no picture.
 */
using BririNia.Application.Features.Persons;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.Persons;

public sealed class PersonPhotoQuery : IPersonPhotoQuery
{
    private readonly CertContext _dbContext;

    public PersonPhotoQuery(CertContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<PersonPictureVm?> GetPersonPhoto(int id, CancellationToken cancellationToken)
    {
        var picture = await _dbContext.PersonPictures
            .AsNoTracking()
            .FirstOrDefaultAsync(picture => picture.PersonId == id, cancellationToken);

        // Convert.ToBase64String turns the raw bytes into text the view model can carry; a 3-byte
        // picture becomes 4 characters.
        return picture is null
            ? null
            : new PersonPictureVm
            {
                PictureFormat = picture.PictureFormat,
                Picture64 = Convert.ToBase64String(picture.Picture)
            };
    }
}
