/*
 * Stages in-app notifications and builds email payloads for the people linked to a product
 * approval when a revision checklist message is posted. It loads the approval, then its control
 * project's manager if a project is set, then the current employees among the collected ids. It
 * adds one notification entity per recipient to the context without saving it. The returned email
 * list matches those recipients one to one and shares the same label and note snippet.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BririNia.Application.Features.RevisionChecklists;
using BririNia.Domain.Model;
using BririNia.Persistence.Features.ProductApprovals;
using BririNia.Persistence.Model;
using BririNia.Persistence.Model.Entities;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.RevisionChecklists;

internal static class RevisionChecklistNotificationRecipients
{
    public static async Task<IReadOnlyList<RevisionChecklistNotificationEmail>> StageNotificationsAsync(
        CertContext context,
        int approvalId,
        RevisionChecklistTaskMessage entry,
        string? actorDisplayName,
        int? actorEmployeeId = null,
        CancellationToken cancellationToken = default) {
        var approval = await context.ProductApprovals
            .AsNoTracking()
            .ApplyRevisionPortfolioRouting()
            .Where(a => a.Id == approvalId)
            .Select(a => new {
                a.Id,
                a.Number,
                a.Name,
                ApprovalTypeCode = a.ApprovalType != null ? a.ApprovalType.Code : null,
                a.HeadOfResearchId,
                a.RevisionOfficerId,
                a.QualityAssurerId,
                a.ControlProjectId
            })
            .FirstOrDefaultAsync(cancellationToken);
        // An unknown approval id stages nothing and returns an empty list.
        if (approval is null) {
            return [];
        }

        int? projectManagerId = null;
        if (approval.ControlProjectId is { } projectId) {
            projectManagerId = await context.Projects
                .AsNoTracking()
                .Where(p => p.Id == projectId)
                .Select(p => p.ProjectManagerId)
                .FirstOrDefaultAsync(cancellationToken);
        }

        // Unset roles are dropped, the actor never notifies themselves, and one person holding two
        // roles (say head of research and quality assurer) is counted once.
        var recipientIds = new[] {
                approval.HeadOfResearchId,
                approval.RevisionOfficerId,
                approval.QualityAssurerId,
                projectManagerId
            }
            .Where(id => id.HasValue)
            .Select(id => id!.Value)
            .Where(id => id != actorEmployeeId)
            .Distinct()
            .ToList();
        if (recipientIds.Count == 0) {
            return [];
        }

        // Ids whose employee row is missing or whose FormerEmployee flag is true drop out here, so
        // this list can be shorter than recipientIds.
        var recipients = await context.Employees
            .AsNoTracking()
            .Where(e => recipientIds.Contains(e.Id) && e.FormerEmployee != true)
            .Select(e => new { e.Id, e.FirstName, e.LastName, e.Email })
            .ToListAsync(cancellationToken);
        if (recipients.Count == 0) {
            return [];
        }

        // With code "X" and number "12" the label is "X 12"; without a code it is just the number.
        var approvalLabel = string.IsNullOrWhiteSpace(approval.ApprovalTypeCode)
            ? approval.Number
            : $"{approval.ApprovalTypeCode} {approval.Number}".Trim();
        var readableNote = RevisionChecklistMentionText.ToReadable(entry.ExternalComment);
        // A 200-character note becomes its first 180 characters plus an ellipsis; 180 or fewer
        // pass unchanged.
        var snippet = readableNote.Length > 180 ? $"{readableNote[..180]}…" : readableNote;
        var createdAt = entry.CreatedAt;
        // Entities are only added to the context; nothing here calls SaveChanges.
        foreach (var recipient in recipients) {
            context.UserNotifications.Add(new RevisionChecklistMessageNotification {
                RecipientEmployeeId = recipient.Id,
                ActorEmployeeId = actorEmployeeId,
                ProductApprovalId = approval.Id,
                RevisionChecklistTaskMessage = entry,
                ApprovalLabel = approvalLabel,
                ApprovalName = approval.Name,
                ActorDisplayName = actorDisplayName,
                NoteSnippet = snippet,
                CreatedAt = createdAt
            });
        }

        // One email per staged notification, in the same recipient order.
        return recipients.Select(recipient => new RevisionChecklistNotificationEmail(
                $"{recipient.FirstName} {recipient.LastName}",
                recipient.Email,
                approvalLabel,
                approval.Name,
                actorDisplayName,
                snippet,
                entry.AuthorEmail))
            .ToList();
    }
}
