/*
 * Loads revision checklists, tasks and sections from the EF Core context, either singly by id for
 * update or together with their sibling rows for activation. The activation lookups run two
 * queries: first the target row, then every row that shares its approval (for checklists) or its
 * section's checklist (for tasks). They return that list together with the target, or null when
 * the target is missing.
 */
using BririNia.Application.Features.RevisionChecklists;
using BririNia.Domain.Model;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.RevisionChecklists;

/// <summary>
/// State-change oriented EF Core repository for revision checklist activation and tracked updates.
/// </summary>
public class RevisionChecklistStateRepository : IRevisionChecklistStateRepository
{
    private readonly CertContext _context;

    /// <summary>
    /// Initializes a new instance of the <see cref="RevisionChecklistStateRepository"/> class.
    /// </summary>
    public RevisionChecklistStateRepository(CertContext context)
    {
        _context = context;
    }

    /// <inheritdoc />
    public async Task<(IReadOnlyList<RevisionChecklist> ActivationContext, RevisionChecklist Checklist)?> GetChecklistActivationContextAsync(
        int checklistId,
        CancellationToken cancellationToken = default)
    {
        var checklist = await _context.RevisionChecklists
            .FirstOrDefaultAsync(c => c.Id == checklistId, cancellationToken);

        // An unknown id yields null rather than an empty context.
        if (checklist is null)
        {
            return null;
        }

        // The list always includes the target itself, since it shares its own ApprovalId; e.g.
        // checklist 5 with ApprovalId 3 returns every checklist with ApprovalId 3, 5 included.
        var activationContext = await _context.RevisionChecklists
            .Where(c => c.ApprovalId == checklist.ApprovalId)
            .ToListAsync(cancellationToken);

        return (activationContext, checklist);
    }

    /// <inheritdoc />
    public Task<RevisionChecklist?> GetChecklistForUpdateAsync(int checklistId, CancellationToken cancellationToken = default)
    {
        // Loads only the one row; returns null when the id is unknown.
        return _context.RevisionChecklists
            .FirstOrDefaultAsync(checklist => checklist.Id == checklistId, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<(IReadOnlyList<RevisionChecklistTask> ChecklistTasks, RevisionChecklistTask Task)?> GetTaskActivationContextAsync(
        int taskId,
        CancellationToken cancellationToken = default)
    {
        var task = await _context.RevisionChecklistTasks
            .Include(t => t.Section)
            .FirstOrDefaultAsync(t => t.Id == taskId, cancellationToken);

        // Include loads Section, so a null here means the task is missing or has no section;
        // either way no context can be built.
        if (task?.Section is null)
        {
            return null;
        }

        var checklistId = task.Section.RevisionChecklistId;
        // Filters on the section's checklist, so tasks from every section of that checklist are
        // returned, the target task included.
        var checklistTasks = await _context.RevisionChecklistTasks
            .Where(t => t.Section.RevisionChecklistId == checklistId)
            .ToListAsync(cancellationToken);

        return (checklistTasks, task);
    }

    /// <inheritdoc />
    public Task<RevisionChecklistTask?> GetTaskForUpdateAsync(int taskId, CancellationToken cancellationToken = default)
    {
        return _context.RevisionChecklistTasks
            .FirstOrDefaultAsync(task => task.Id == taskId, cancellationToken);
    }

    /// <inheritdoc />
    public Task<RevisionChecklistSection?> GetSectionForUpdateAsync(int sectionId, CancellationToken cancellationToken = default)
    {
        return _context.RevisionChecklistSections
            .FirstOrDefaultAsync(section => section.Id == sectionId, cancellationToken);
    }
}
