/*
 * Stores and reads the messages posted in a revision checklist section through the Entity
 * Framework context, including file attachments and reply links. Creating messages saves them at
 * once, then, for non-internal messages when a notification scope is given, asks
 * RevisionChecklistNotificationRecipients for notification emails and returns them with the mapped
 * DTOs. Read methods use untracked queries, except GetEntryDeletionContextAsync, whose tracked
 * entry is meant to be handed to StageDeleteEntryAsync. That method only marks rows for removal,
 * so the caller must save the context afterwards for the delete to take effect. Timestamps come
 * from the injected clock.
 */
using BririNia.Application.Features.Notifications;
using BririNia.Application.Features.RevisionChecklists;
using BririNia.Domain.Model;
using BririNia.Persistence.Model;
using BririNia.Persistence.Model.Entities;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.RevisionChecklists;

public class RevisionChecklistEntryRepository(
    CertContext context,
    TimeProvider? timeProvider = null)
    : IRevisionChecklistEntryQuery, IRevisionChecklistEntryRepository
{
    private readonly CertContext _context = context;
    /// <summary>
    /// Uses the system clock when no provider is supplied; a supplied provider decides every
    /// CreatedAt value written by this repository.
    /// </summary>
    private readonly TimeProvider _timeProvider = timeProvider ?? TimeProvider.System;

    /// <summary>
    /// Returns null when no section has the given id; otherwise the approval, holder and section
    /// ids that file storage needs, with a null holder name when the approval has no holder.
    /// </summary>
    public Task<RevisionChecklistAttachmentStorageContext?> GetRevisionChecklistAttachmentStorageContextAsync(
        int sectionId,
        CancellationToken cancellationToken)
    {
        // The projection runs as one database query and loads no entities, so the navigation chain
        // is read through joins rather than lazy loading.
        return _context.RevisionChecklistSections
            .AsNoTracking()
            .Where(section => section.Id == sectionId)
            .Select(section => new RevisionChecklistAttachmentStorageContext(
                section.RevisionChecklist.ApprovalId,
                section.RevisionChecklist.Approval.Number,
                section.RevisionChecklist.Approval.HolderId,
                section.RevisionChecklist.Approval.Holder != null ? section.RevisionChecklist.Approval.Holder.Name : null,
                section.Id))
            .FirstOrDefaultAsync(cancellationToken);
    }

    /// <summary>
    /// Returns null only when the section does not exist; the message text from the DTO is stored
    /// without length trimming, while the author email is trimmed and capped.
    /// </summary>
    public async Task<RevisionChecklistEntryCreateResult?> CreateEntryAsync(
        int sectionId,
        int? taskId,
        RevisionChecklistTaskMessageCreateDto dto,
        string author,
        string authorEmail,
        UserNotificationVisibilityScope? notificationScope,
        CancellationToken cancellationToken)
    {
        var section = await _context.RevisionChecklistSections
            .Include(s => s.RevisionChecklist)
            .FirstOrDefaultAsync(s => s.Id == sectionId, cancellationToken);

        if (section == null)
        {
            return null;
        }

        var entry = new RevisionChecklistTaskMessage
        {
            RevisionChecklistSectionId = sectionId,
            RevisionChecklistTaskId = taskId,
            AuthorEmail = TruncateAuthorEmail(authorEmail, author),
            ExternalComment = dto.Text,
            IsInternal = dto.IsInternal,
            ReplyToMessageId = dto.ReplyToMessageId,
            CreatedAt = _timeProvider.GetUtcNow().UtcDateTime
        };

        _context.RevisionChecklistTaskMessages.Add(entry);

        // Saving before staging notifications gives the new message its stored key, so the
        // notification step receives a persisted entry.
        await _context.SaveChangesAsync(cancellationToken);

        // The checklist navigation can be null, in which case approvalId has no value and no
        // notifications are produced.
        var approvalId = section.RevisionChecklist?.ApprovalId;
        IReadOnlyList<RevisionChecklistNotificationEmail> notifications = Array.Empty<RevisionChecklistNotificationEmail>();

        // Internal messages and calls without a visibility scope return an empty notification
        // list.
        if (approvalId.HasValue && !dto.IsInternal && notificationScope is not null)
        {
            notifications = await RevisionChecklistNotificationRecipients.StageNotificationsAsync(
                _context,
                approvalId.Value,
                entry,
                author,
                notificationScope.EmployeeId,
                cancellationToken);
        }

        return new RevisionChecklistEntryCreateResult(
            RevisionChecklistMapper.ToRevisionChecklistTaskMessageDto(entry),
            notifications);
    }

    /// <summary>
    /// Writes one message per uploaded file, each repeating the same text, author, reply target and
    /// timestamp; with no files it writes a single text-only message. Returns null when the section
    /// or its checklist is missing.
    /// </summary>
    public async Task<RevisionChecklistEntriesCreateResult?> CreateEntriesAsync(
        int sectionId,
        int? taskId,
        string text,
        bool isInternal,
        int? replyToMessageId,
        IReadOnlyList<RevisionChecklistEntryFileMetadata> files,
        string author,
        string authorEmail,
        UserNotificationVisibilityScope? notificationScope,
        CancellationToken cancellationToken)
    {
        var section = await _context.RevisionChecklistSections
            .Include(s => s.RevisionChecklist)
            .FirstOrDefaultAsync(s => s.Id == sectionId, cancellationToken);

        if (section == null)
        {
            return null;
        }

        var checklist = section.RevisionChecklist;
        if (checklist == null)
        {
            return null;
        }

        var approvalId = checklist.ApprovalId;

        string truncatedEmail = TruncateAuthorEmail(authorEmail, author);
        // Caps the shared text at 2000 characters, so a 2500-character text is stored as its first
        // 2000.
        var externalComment = text.Length > 2000 ? text.Substring(0, 2000) : text;
        var now = _timeProvider.GetUtcNow().UtcDateTime;

        var entries = new List<RevisionChecklistTaskMessage>();

        if (files.Count == 0)
        {
            entries.Add(new RevisionChecklistTaskMessage
            {
                RevisionChecklistSectionId = sectionId,
                RevisionChecklistTaskId = taskId,
                AuthorEmail = truncatedEmail,
                ExternalComment = externalComment,
                IsInternal = isInternal,
                ReplyToMessageId = replyToMessageId,
                CreatedAt = now
            });
        }
        else
        {
            // Each file becomes its own message row carrying either a storage key or inline data,
            // as given in the metadata.
            foreach (var file in files)
            {
                // Extract file extension from the file name (without the leading dot).
                // Fall back to MIME type if no extension is present.
                string extension = Path.GetExtension(file.FileName);
                // For "report.PDF" this gives "PDF"; for a name without extension and content type
                // "image/png" it gives "png". The result is later cut to 50 characters.
                string fileType = !string.IsNullOrEmpty(extension)
                    ? extension.TrimStart('.')
                    : file.ContentType.Split('/').LastOrDefault() ?? "bin";

                // Names longer than 250 characters keep only their first 250.
                string truncatedFileName = file.FileName.Length > 250
                    ? file.FileName.Substring(0, 250)
                    : file.FileName;

                entries.Add(new RevisionChecklistTaskMessage
                {
                    RevisionChecklistSectionId = sectionId,
                    RevisionChecklistTaskId = taskId,
                    AuthorEmail = truncatedEmail,
                    ExternalComment = externalComment,
                    IsInternal = isInternal,
                    ReplyToMessageId = replyToMessageId,
                    CreatedAt = now,
                    FileName = truncatedFileName,
                    FileType = fileType.Length > 50 ? fileType.Substring(0, 50) : fileType,
                    StorageKey = file.StorageKey,
                    FileData = file.FileData
                });
            }
        }

        _context.RevisionChecklistTaskMessages.AddRange(entries);
        await _context.SaveChangesAsync(cancellationToken);

        IReadOnlyList<RevisionChecklistNotificationEmail> notifications = Array.Empty<RevisionChecklistNotificationEmail>();

        // Notifications are staged once per call, from the first message only; entries always
        // holds at least one message at this point because the no-file case adds one.
        if (!isInternal && notificationScope is not null)
        {
            notifications = await RevisionChecklistNotificationRecipients.StageNotificationsAsync(
                _context,
                approvalId,
                entries[0],
                author,
                notificationScope.EmployeeId,
                cancellationToken);
        }

        return new RevisionChecklistEntriesCreateResult(
            RevisionChecklistMapper.ToRevisionChecklistTaskMessageDtos(entries),
            notifications);
    }

    /// <summary>
    /// Returns null when the section does not exist, but an empty list when it exists and has no
    /// messages, so callers can tell the two apart.
    /// </summary>
    public async Task<List<RevisionChecklistTaskMessageDto>?> GetEntriesAsync(
        int sectionId,
        CancellationToken cancellationToken = default)
    {
        var exists = await _context.RevisionChecklistSections
            .AnyAsync(s => s.Id == sectionId, cancellationToken);

        if (!exists)
        {
            return null;
        }

        // Messages come back oldest first, with their task and replied-to message loaded for the
        // mapper.
        var entries = await _context.RevisionChecklistTaskMessages
            .AsNoTracking()
            .Include(e => e.Task)
            .Include(e => e.ReplyToMessage)
            .Where(e => e.RevisionChecklistSectionId == sectionId)
            .OrderBy(e => e.CreatedAt)
            .ToListAsync(cancellationToken);

        return RevisionChecklistMapper.ToRevisionChecklistTaskMessageDtos(entries);
    }

    /// <summary>
    /// A null result covers both a missing message and a message that belongs to a different
    /// section.
    /// </summary>
    public async Task<RevisionChecklistTaskMessageDto?> GetEntryAsync(
        int sectionId,
        int entryId,
        CancellationToken cancellationToken = default)
    {
        var entry = await _context.RevisionChecklistTaskMessages
            .AsNoTracking()
            .Include(e => e.Task)
            .FirstOrDefaultAsync(e => e.Id == entryId && e.RevisionChecklistSectionId == sectionId, cancellationToken);

        if (entry == null)
        {
            return null;
        }

        return RevisionChecklistMapper.ToRevisionChecklistTaskMessageDto(entry);
    }

    public async Task<RevisionChecklistEntryFileStorageMetadata?> GetEntryFileMetadataAsync(
        int sectionId,
        int entryId,
        CancellationToken cancellationToken = default)
    {
        // Only the file columns are selected, so the message text and related rows are not loaded.
        var result = await _context.RevisionChecklistTaskMessages
            .AsNoTracking()
            .Where(e => e.Id == entryId && e.RevisionChecklistSectionId == sectionId)
            .Select(e => new { e.FileName, e.FileType, e.StorageKey, e.FileData })
            .FirstOrDefaultAsync(cancellationToken);

        // Text-only messages, with no storage key and no inline data, are treated like missing
        // ones and return null.
        if (result == null || (string.IsNullOrEmpty(result.StorageKey) && result.FileData == null))
        {
            return null;
        }

        return new RevisionChecklistEntryFileStorageMetadata(
            result.StorageKey,
            result.FileName,
            result.FileType,
            result.FileData);
    }

    /// <summary>
    /// The entry is loaded with tracking so the same instance can be passed to
    /// StageDeleteEntryAsync and removed on the next save.
    /// </summary>
    public async Task<(RevisionChecklistTaskMessage Entry, bool HasReplies)?> GetEntryDeletionContextAsync(
        int sectionId,
        int entryId,
        CancellationToken cancellationToken)
    {
        var entry = await _context.RevisionChecklistTaskMessages
            .FirstOrDefaultAsync(e => e.Id == entryId && e.RevisionChecklistSectionId == sectionId, cancellationToken);

        if (entry == null)
        {
            return null;
        }

        // Counts replies from any section, matching only on the replied-to id.
        var hasReplies = await _context.RevisionChecklistTaskMessages
            .AnyAsync(e => e.ReplyToMessageId == entryId, cancellationToken);

        return (entry, hasReplies);
    }

    /// <summary>
    /// Marks the message and every message notification pointing to it for removal; nothing is
    /// written until the caller saves the context.
    /// </summary>
    public async Task StageDeleteEntryAsync(RevisionChecklistTaskMessage entry, CancellationToken cancellationToken)
    {
        var notifications = await _context.UserNotifications
            .OfType<RevisionChecklistMessageNotification>()
            .Where(n => n.RevisionChecklistTaskMessageId == entry.Id)
            .ToListAsync(cancellationToken);

        // Notifications are removed together with the message so none of them is left referring to
        // a deleted message id.
        _context.UserNotifications.RemoveRange(notifications);
        _context.RevisionChecklistTaskMessages.Remove(entry);
    }

    /// <summary>
    /// A blank or whitespace-only email falls back to the author name; otherwise the email is
    /// trimmed. Either value is capped at 200 characters.
    /// </summary>
    private static string TruncateAuthorEmail(string authorEmail, string author)
    {
        string email = string.IsNullOrWhiteSpace(authorEmail) ? author : authorEmail.Trim();
        return email.Length > 200 ? email.Substring(0, 200) : email;
    }
}
