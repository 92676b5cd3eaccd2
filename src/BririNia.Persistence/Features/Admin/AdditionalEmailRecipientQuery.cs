/*
 * Reads additional email recipients: GetAllAsync projects every recipient, active or not, and
 * GetActiveEmailsAsync returns just the emails of active ones.
 */
using BririNia.Application.Features.Admin;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.Admin;

public sealed class AdditionalEmailRecipientQuery : IAdditionalEmailRecipientQuery
{
    private readonly CertContext _dbContext;

    public AdditionalEmailRecipientQuery(CertContext dbContext)
    {
        _dbContext = dbContext;
    }

    public Task<List<AdditionalEmailRecipientDto>> GetAllAsync(CancellationToken cancellationToken)
    {
        // The Select is translated to SQL, so only these three columns are read; without an
        // OrderBy, row order is up to the database.
        return _dbContext.AdditionalEmailRecipients
            .Select(recipient => new AdditionalEmailRecipientDto
            {
                Id = recipient.Id,
                Email = recipient.Email,
                IsActive = recipient.IsActive
            })
            .ToListAsync(cancellationToken);
    }

    public Task<List<string>> GetActiveEmailsAsync(CancellationToken cancellationToken = default)
    {
        // The IsActive filter runs in the database, so inactive rows are never loaded.
        return _dbContext.AdditionalEmailRecipients
            .Where(recipient => recipient.IsActive)
            .Select(recipient => recipient.Email)
            .ToListAsync(cancellationToken);
    }
}
