/*
 * Records an external URL as a published document of an approval. PublishAsync looks for a row of
 * that approval whose FileName equals the URL, refreshes it if found and otherwise adds a new one.
 * Both cases are persisted by one SaveChangesAsync call, and the log entry then records which path
 * was taken.
 */
using BririNia.Application.Features.Documents;
using BririNia.Persistence.Model;
using BririNia.Persistence.Model.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace BririNia.Persistence.Features.Documents;

public sealed partial class DocumentUrlRepository : IDocumentUrlRepository
{
    private readonly CertContext _context;
    private readonly ILogger<DocumentUrlRepository> _logger;
    private readonly TimeProvider _timeProvider;


    public DocumentUrlRepository(
        CertContext context,
        ILogger<DocumentUrlRepository> logger,
        TimeProvider? timeProvider = null)
    {
        _context = context;
        _logger = logger;
        // A null provider falls back to the system clock, while an injected TimeProvider lets
        // callers control the timestamp.
        _timeProvider = timeProvider ?? TimeProvider.System;
    }


    public async Task PublishAsync(
        int approvalId,
        string absoluteUrl,
        CancellationToken cancellationToken)
    {
        // Takes local wall-clock time without its offset, so FileDate stores local time rather
        // than UTC.
        DateTime fileDate = _timeProvider.GetLocalNow().DateTime;
        // SingleOrDefaultAsync returns null when no row matches, and throws if the same URL is
        // stored more than once for this approval.
        ApprovalDocument? document = await _context.ApprovalDocuments
            .SingleOrDefaultAsync(
                candidate => candidate.ApprovalId == approvalId
                             && candidate.FileName == absoluteUrl,
                cancellationToken);

        if (document is not null)
        {
            document.FileName = absoluteUrl;
            // Clearing FileData leaves the row holding only the link, even if it previously
            // carried file content.
            document.FileData = null;
            document.FileDate = fileDate;
            document.FileType = "URL";
            document.Publish = true;
            document.LanguageId = 1;
        }
        else
        {
            _context.ApprovalDocuments.Add(new ApprovalDocument
            {
                ApprovalId = approvalId,
                FileName = absoluteUrl,
                FileData = null,
                FileDate = fileDate,
                FileType = "URL",
                Publish = true,
                LanguageId = 1
            });
        }

        // One save persists either the tracked changes to the existing row or the newly added
        // entity.
        await _context.SaveChangesAsync(cancellationToken);
        // document is null exactly when a new row was added, so the flag distinguishes updates
        // from inserts.
        LogSavedApprovalUrlDocumentForApproval(_logger, approvalId, document is not null);
    }

    // ==================================================================
    // Logging
    // ==================================================================

    [LoggerMessage(EventId = 2027, Level = LogLevel.Information, Message = "Saved approval URL document for approval {ApprovalId}. UpdatedExisting={UpdatedExisting}")]
    private static partial void LogSavedApprovalUrlDocumentForApproval(ILogger logger, int approvalId, bool updatedExisting);
}
