/*
 * Answers read-only questions that template create, update and share logic asks before writing. It
 * checks whether an owner already uses a template name under a storage key, which active employees
 * match given normalized emails, and who owns a given template. Every query runs without change
 * tracking.
 */
using BririNia.Application.Features.GridViewTemplates;
using BririNia.Persistence.Model;
using BririNia.Persistence.Model.Entities;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.GridViewTemplates;

public sealed class GridViewTemplateMutationFacts : IGridViewTemplateMutationFacts
{
    private readonly CertContext _context;

    public GridViewTemplateMutationFacts(CertContext context)
    {
        _context = context;
    }

    /// <summary>
    /// Only the stored name is lowercased in SQL and compared with the lowercased input. Neither
    /// side is trimmed, so "Report" conflicts with "report" but not with "report ". Passing
    /// currentTemplateId leaves that template out, so an edit that keeps its own name is not
    /// reported as a duplicate.
    /// </summary>
    public async Task<bool> TemplateNameExistsAsync(
        int ownerEmployeeId,
        string storageKey,
        string name,
        int? currentTemplateId,
        CancellationToken cancellationToken = default)
    {
        var normalizedName = name.ToLowerInvariant();
        return await _context.GridViewTemplates
            .AsNoTracking()
            .AnyAsync(x =>
                    x.OwnerEmployeeId == ownerEmployeeId
                    && x.StorageKey == storageKey
                    && x.Name.ToLower() == normalizedName
                    && (!currentTemplateId.HasValue || x.Id != currentTemplateId.Value),
                cancellationToken);
    }

    public async Task<IReadOnlyList<GridViewTemplateSharedEmployee>> GetActiveEmployeesByNormalizedEmailAsync(
        IReadOnlyCollection<string> normalizedEmails,
        CancellationToken cancellationToken = default)
    {
        // An empty input returns an empty list without querying the database.
        if (normalizedEmails.Count == 0)
            return [];

        var emailList = normalizedEmails.ToList();

        // FormerEmployee != true keeps employees whose flag is false or null. Emails with no
        // matching active employee are simply absent from the result, so callers can compare
        // counts to find unknown addresses.
        return await _context.Employees
            .AsNoTracking()
            .Where(x =>
                x.FormerEmployee != true
                && x.NormalizedEmail != null
                && emailList.Contains(x.NormalizedEmail))
            .Select(x => new GridViewTemplateSharedEmployee(x.Id, x.NormalizedEmail))
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Returns null when no template has this id.
    /// </summary>
    public async Task<GridViewTemplateOwnership?> GetTemplateOwnershipAsync(
        int id,
        CancellationToken cancellationToken = default)
    {
        return await _context.GridViewTemplates
            .AsNoTracking()
            .Where(template => template.Id == id)
            .Select(template => new GridViewTemplateOwnership(template.Id, template.OwnerEmployeeId))
            .SingleOrDefaultAsync(cancellationToken);
    }
}
