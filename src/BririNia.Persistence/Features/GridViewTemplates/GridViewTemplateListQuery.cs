/*
 * Loads the grid view templates an employee may see and turns them into DTOs for that employee.
 * The query keeps templates the employee owns, public ones, research-group templates owned by the
 * employee's head of research, and ones shared with the employee directly. It can narrow the
 * result to one storage key. The mapper then marks ownership and builds a sorted list of share
 * emails.
 */
using BririNia.Application.Features.GridViewTemplates;
using BririNia.Domain.Model;
using BririNia.Persistence.Model;
using BririNia.Persistence.Model.Entities;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.GridViewTemplates;

public sealed class GridViewTemplateListQuery : IGridViewTemplateListQuery
{
    private readonly CertContext _context;

    public GridViewTemplateListQuery(CertContext context)
    {
        _context = context;
    }

    public async Task<List<GridViewTemplateDto>> GetTemplatesAsync(
        GridViewTemplateVisibilityScope scope,
        string? storageKey,
        CancellationToken cancellationToken = default)
    {
        // The owner and share employees are loaded eagerly because ToDto reads the owner's name
        // and email and each share's email. The research-group branch applies only when the scope
        // has a head of research, so without one only owned, public and shared templates match.
        var query = _context.GridViewTemplates
            .AsNoTracking()
            .Include(x => x.OwnerEmployee)
            .Include(x => x.Shares)
            .ThenInclude(x => x.Employee)
            .Where(x =>
                x.OwnerEmployeeId == scope.EmployeeId ||
                x.Visibility == GridViewTemplateVisibility.Public ||
                (
                    scope.HeadOfResearchId.HasValue &&
                    x.Visibility == GridViewTemplateVisibility.ResearchGroup &&
                    x.OwnerEmployeeId == scope.HeadOfResearchId.Value
                ) ||
                x.Shares.Any(share => share.EmployeeId == scope.EmployeeId));

        // A null or whitespace key means no key filter. Otherwise the key is trimmed, so " grid "
        // matches templates stored as "grid".
        if (!string.IsNullOrWhiteSpace(storageKey))
        {
            var normalizedStorageKey = storageKey.Trim();
            query = query.Where(x => x.StorageKey == normalizedStorageKey);
        }

        // Results are grouped by storage key, with the most recently updated template first within
        // each key.
        var entities = await query
            .OrderBy(x => x.StorageKey)
            .ThenByDescending(x => x.UpdatedAt)
            .ToListAsync(cancellationToken);

        return entities
            .Select(template => template.ToDto(scope.EmployeeId))
            .ToList();
    }
}

internal static class GridViewTemplateMapper
{
    internal static GridViewTemplateDto ToDto(
        this GridViewTemplate template,
        int currentEmployeeId)
    {
        var sharedWithEmployeeEmails = template.Shares
            .Select(x => NormalizeEmail(x.Employee?.Email))
            .Where(email => !string.IsNullOrWhiteSpace(email))
            .Select(email => email!)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(email => email, StringComparer.OrdinalIgnoreCase)
            .ToList();

        return new GridViewTemplateDto
        {
            Id = template.Id,
            StorageKey = template.StorageKey,
            Name = template.Name,
            PayloadJson = template.PayloadJson,
            CreatedAt = template.CreatedAt,
            UpdatedAt = template.UpdatedAt,
            Visibility = template.Visibility,
            IsOwnedByCurrentUser = template.OwnerEmployeeId == currentEmployeeId,
            OwnerName = template.OwnerEmployee?.Name,
            OwnerEmail = template.OwnerEmployee?.Email,
            SharedWithEmployeeEmails = sharedWithEmployeeEmails
        };
    }

    /// <summary>
    /// Returns null for null or blank input so the caller's whitespace filter removes it.
    /// </summary>
    private static string? NormalizeEmail(string? email)
    {
        if (string.IsNullOrWhiteSpace(email))
        {
            return null;
        }

        return email.Trim().ToLowerInvariant();
    }
}
