/*
 * Upserts document metadata for one approval. It loads the approval, then for each file looks for
 * a document with the same approval id and file name, overwriting that document or adding a new
 * one. Every document touched in a call gets the same timestamp, the same publish flag and a
 * language id taken from its file name. Changes are only tracked in the EF Core context, not saved
 * here. The storage keys of overwritten documents are returned so the caller can deal with the old
 * files.
 */
using System.Text.RegularExpressions;
using BririNia.Application.Features.Documents;
using BririNia.Domain.Model;
using BririNia.Persistence.Model;
using BririNia.Persistence.Model.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace BririNia.Persistence.Features.Documents;

/// <summary>
/// EF Core write boundary for published download document metadata.
/// </summary>
public sealed partial class PublishedDocumentMetadataRepository(Model.CertContext context
    , ILogger<PublishedDocumentMetadataRepository> logger
    , TimeProvider? timeProvider = null) : IPublishedDocumentMetadataRepository
{
    /// <summary>
    /// Falls back to the system clock when no clock is supplied.
    /// </summary>
    private readonly TimeProvider _timeProvider = timeProvider ?? TimeProvider.System;

    /// <inheritdoc />
    public async Task<IReadOnlyList<string>> PublishAsync(int approvalId
        , IReadOnlyList<PublishDownloadDocumentMetadata> files
        , bool publish
        , CancellationToken cancellationToken)
    {
        // SingleAsync throws when no approval has this id, so the caller must pass an existing
        // one.
        var approval = await context.ProductApprovals
            .SingleAsync(approval => approval.Id == approvalId, cancellationToken);

        var createdCount = 0;
        var updatedCount = 0;
        var replacedStorageKeys = new List<string>();
        // Read once so that every file in the batch shares one local-time FileDate.
        var fileDate = _timeProvider.GetLocalNow().DateTime;
        foreach (var file in files)
        {
            // This queries the database, so it does not see documents added earlier in this loop;
            // it throws if more than one stored row matches.
            var document = await context.ApprovalDocuments
                .SingleOrDefaultAsync(candidate => candidate.ApprovalId == approval.Id && candidate.FileName == file.FileName, cancellationToken);

            var languageId = DetermineLanguage(approval, file.FileName);
            if (document is not null)
            {
                // Records the key being overwritten; null or empty keys are skipped because they
                // name no stored file.
                if (!string.IsNullOrEmpty(document.StorageKey))
                {
                    replacedStorageKeys.Add(document.StorageKey);
                }

                updatedCount++;
                UpdateApprovalDocument(publish, file, document, languageId, fileDate);
            }
            else
            {
                context.ApprovalDocuments.Add(CreateApprovalDocument(publish, approval, file, languageId, fileDate));
                createdCount++;
            }
        }

        LogQueuedDocumentMetadataForApproval(logger, approvalId, createdCount, updatedCount, publish);
        return replacedStorageKeys;
    }

    private static void UpdateApprovalDocument(bool publish
        , PublishDownloadDocumentMetadata file
        , ApprovalDocument document
        , int languageId
        , DateTime fileDate)
    {
        document.FileName = file.FileName;
        document.FileDate = fileDate;
        document.Publish = publish;
        document.LanguageId = languageId;
        // Both the storage key and the inline data are overwritten, even when the incoming values
        // are null or empty.
        document.StorageKey = file.StorageKey;
        document.FileData = file.FileData;
    }

    private static ApprovalDocument CreateApprovalDocument(bool publish
        , ProductApproval productApproval
        , PublishDownloadDocumentMetadata file
        , int languageId
        , DateTime fileDate)
    {
        return new ApprovalDocument
        {
            ApprovalId = productApproval.Id,
            FileName = file.FileName,
            FileDate = fileDate,
            Publish = publish,
            LanguageId = languageId,
            StorageKey = file.StorageKey,
            FileData = file.FileData
        };
    }

    private static int DetermineLanguage(ProductApproval productApproval, string fileName)
    {
        // Matches the escaped approval number, then one of s, g or e, an optional captured word
        // character, and a .doc, .docx or .pdf ending. For number 123: "123se.pdf" captures "e"
        // and gives 2, "123s.pdf" captures nothing and gives 1. Matching is case-sensitive.
        var languageRegex = new Regex($@"{Regex.Escape(productApproval.Number)}[sge]([\w])?\.(docx?|pdf)$", RegexOptions.CultureInvariant);
        var modifier = languageRegex.Match(fileName).Groups[1].Value;
        // An empty capture or an unknown character maps to 1; a name that does not match the
        // pattern at all also yields an empty group.
        return modifier switch
        {
            "e" => 2,
            "t" => 3,
            "f" => 4,
            _ => 1
        };
    }

    [LoggerMessage(EventId = 2029, Level = LogLevel.Information, Message = "Queued document metadata for approval {ApprovalId}. Created={CreatedCount}, Updated={UpdatedCount}, Publish={Publish}")]
    private static partial void LogQueuedDocumentMetadataForApproval(ILogger logger, int approvalId, int createdCount, int updatedCount, bool publish);
}
