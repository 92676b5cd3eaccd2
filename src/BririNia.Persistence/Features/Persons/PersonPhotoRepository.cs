/*
 * Stores, replaces or removes the single picture row kept for a person. Rows are loaded with
 * tracking, so the changes made in memory are written by the following SaveChangesAsync call.
 * Logging runs only after a save completes, so a failed save throws before anything is logged. The
 * log methods are partial and generated from their LoggerMessage attributes.
 */
using BririNia.Persistence.Model;
using BririNia.Persistence.Model.Entities;
using BririNia.Application.Features.Persons;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace BririNia.Persistence.Features.Persons;

public partial class PersonPhotoRepository : IPersonPhotoRepository
{
    private readonly CertContext _dbContext;
    private readonly ILogger<PersonPhotoRepository> _logger;

    public PersonPhotoRepository(CertContext dbContext, ILogger<PersonPhotoRepository> logger)
    {
        _dbContext = dbContext;
        _logger = logger;
    }

    /// <summary>
    /// Works as an upsert: the first matching picture row is updated in place, or a new row is
    /// added when none exists.
    /// </summary>
    public async Task PublishPhotoAsync(int personId, byte[] photoBytes, string pictureFormat, CancellationToken cancellationToken)
    {
        var existingPicture = await _dbContext.PersonPictures
            .FirstOrDefaultAsync(picture => picture.PersonId == personId, cancellationToken);
        // Captured before the branch so the log entry can say whether the photo was inserted or
        // replaced.
        var replacedExistingPhoto = existingPicture is not null;

        if (existingPicture is null)
        {
            var newPicture = new PersonPicture
            {
                PersonId = personId,
                Picture = photoBytes,
                PictureFormat = pictureFormat
            };
            _dbContext.PersonPictures.Add(newPicture);
        }
        else
        {
            existingPicture.Picture = photoBytes;
            existingPicture.PictureFormat = pictureFormat;
        }

        await _dbContext.SaveChangesAsync(cancellationToken);

        LogSavedPhotoForPerson(_logger, personId, replacedExistingPhoto, pictureFormat);
    }

    /// <summary>
    /// Returns false, without saving, when the person has no picture; returns true only after the
    /// row is removed and saved.
    /// </summary>
    public async Task<bool> DeletePersonPhoto(int id, CancellationToken cancellationToken)
    {
        var picture = await _dbContext.PersonPictures
            .FirstOrDefaultAsync(picture => picture.PersonId == id, cancellationToken);

        if (picture is null)
        {
            return false;
        }

        _dbContext.PersonPictures.Remove(picture);
        await _dbContext.SaveChangesAsync(cancellationToken);
        LogDeletedPhotoForPerson(_logger, id);
        return true;
    }

    /// <summary>
    /// The event Ids 2035 and 2036 let the save and delete entries be filtered apart in the logs.
    /// </summary>
    [LoggerMessage(EventId = 2035, Level = LogLevel.Information, Message = "Saved photo for person {PersonId}. ReplacedExisting={ReplacedExisting}, PictureFormat={PictureFormat}")]
    private static partial void LogSavedPhotoForPerson(ILogger logger, int personId, bool replacedExisting, string pictureFormat);

    [LoggerMessage(EventId = 2036, Level = LogLevel.Information, Message = "Deleted photo for person {PersonId}")]
    private static partial void LogDeletedPhotoForPerson(ILogger logger, int personId);
}
