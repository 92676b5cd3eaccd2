/*
 * Creates, updates and deletes additional email recipients, saving each change at once and then
 * writing an Information log entry. Update and delete return false when no recipient has the given
 * id, and in that case nothing is saved or logged. The class is partial so the LoggerMessage
 * source generator can supply the bodies of the private log methods.
 */
using BririNia.Application.Features.Admin;
using BririNia.Persistence.Model;
using BririNia.Persistence.Model.Entities;
using Microsoft.Extensions.Logging;

namespace BririNia.Persistence.Features.Admin;

public sealed partial class AdditionalEmailRecipientRepository : IAdditionalEmailRecipientRepository
{
    private readonly CertContext _dbContext;
    private readonly ILogger<AdditionalEmailRecipientRepository> _logger;

    public AdditionalEmailRecipientRepository(
        CertContext dbContext,
        ILogger<AdditionalEmailRecipientRepository> logger)
    {
        _dbContext = dbContext;
        _logger = logger;
    }

    public async Task CreateAsync(string email, CancellationToken cancellationToken = default)
    {
        // A new recipient always starts active; the caller cannot choose the initial state.
        var recipient = new AdditionalEmailRecipient
        {
            Email = email,
            IsActive = true
        };

        _dbContext.AdditionalEmailRecipients.Add(recipient);
        await _dbContext.SaveChangesAsync(cancellationToken);

        // Logging follows the save, so it writes the Id the entity holds after saving; the email
        // itself is not logged.
        LogCreatedAdditionalEmailRecipient(_logger, recipient.Id, recipient.IsActive);
    }

    public async Task<bool> UpdateAsync(
        int id,
        string? email,
        bool? isActive,
        CancellationToken cancellationToken = default)
    {
        var recipient = await _dbContext.AdditionalEmailRecipients.FindAsync([id], cancellationToken);
        if (recipient is null)
        {
            return false;
        }

        // A null email or isActive leaves that field as it is; for example UpdateAsync(5, null,
        // false) only deactivates recipient 5.
        if (email is not null && recipient.Email != email)
        {
            recipient.Email = email;
        }

        if (isActive.HasValue && recipient.IsActive != isActive.Value)
        {
            recipient.IsActive = isActive.Value;
        }

        // The save and the log happen even when neither field changed, so an update that alters
        // nothing still returns true.
        await _dbContext.SaveChangesAsync(cancellationToken);

        LogUpdatedAdditionalEmailRecipient(_logger, recipient.Id, recipient.IsActive);
        return true;
    }

    public async Task<bool> DeleteAsync(int id, CancellationToken cancellationToken = default)
    {
        var recipient = await _dbContext.AdditionalEmailRecipients.FindAsync([id], cancellationToken);
        if (recipient is null)
        {
            return false;
        }

        _dbContext.AdditionalEmailRecipients.Remove(recipient);
        await _dbContext.SaveChangesAsync(cancellationToken);

        // The removed entity is still held in memory, so its Id can be read for the log.
        LogDeletedAdditionalEmailRecipient(_logger, recipient.Id);
        return true;
    }

    /// <summary>
    /// Event ids 2001 to 2003 tell create, update and delete entries apart.
    /// </summary>
    [LoggerMessage(
        EventId = 2001,
        Level = LogLevel.Information,
        Message = "Created additional email recipient {RecipientId}. IsActive={IsActive}")]
    private static partial void LogCreatedAdditionalEmailRecipient(ILogger logger, int recipientId, bool isActive);

    [LoggerMessage(
        EventId = 2002,
        Level = LogLevel.Information,
        Message = "Updated additional email recipient {RecipientId}. IsActive={IsActive}")]
    private static partial void LogUpdatedAdditionalEmailRecipient(ILogger logger, int recipientId, bool isActive);

    [LoggerMessage(
        EventId = 2003,
        Level = LogLevel.Information,
        Message = "Deleted additional email recipient {RecipientId}")]
    private static partial void LogDeletedAdditionalEmailRecipient(ILogger logger, int recipientId);
}
