/*
 * Creates, updates and deletes saved grid view templates and their per-employee shares. Create and
 * update each save first. They then reload the template without tracking, together with its owner
 * and shared employees, so that GridViewTemplateMapper can build the DTO as seen by the current
 * employee. Timestamps come from the injected TimeProvider, or from the system clock when none is
 * given.
 */
using BririNia.Application.Features.GridViewTemplates;
using BririNia.Persistence.Model;
using BririNia.Persistence.Model.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BririNia.Persistence.Features.GridViewTemplates;

public sealed class GridViewTemplateRepository : IGridViewTemplateRepository
{
    private readonly CertContext _context;
    private readonly TimeProvider _timeProvider;

    public GridViewTemplateRepository(
        CertContext context,
        TimeProvider? timeProvider = null)
    {
        _context = context;
        // A null timeProvider falls back to TimeProvider.System, so callers that pass nothing get
        // real UTC time.
        _timeProvider = timeProvider ?? TimeProvider.System;
    }

    public async Task<GridViewTemplateDto> CreateTemplateAsync(
        GridViewTemplateMutationData templateData,
        int currentEmployeeId,
        CancellationToken cancellationToken = default)
    {
        // A single timestamp is used, so CreatedAt, UpdatedAt and every share's CreatedAt are
        // identical.
        var now = _timeProvider.GetUtcNow().UtcDateTime;

        var template = new GridViewTemplate
        {
            OwnerEmployeeId = currentEmployeeId,
            StorageKey = templateData.StorageKey,
            Name = templateData.Name,
            PayloadJson = templateData.PayloadJson,
            Visibility = templateData.Visibility,
            CreatedAt = now,
            UpdatedAt = now,
            Shares = templateData.SharedEmployeeIds
                .Select(employeeId => new GridViewTemplateShare
                {
                    EmployeeId = employeeId,
                    CreatedAt = now,
                })
                .ToList(),
        };

        _context.GridViewTemplates.Add(template);
        // The save assigns template.Id, which the reload below needs.
        await _context.SaveChangesAsync(cancellationToken);

        // The template is reloaded from the database so the mapper receives the owner and the
        // share employees.
        var savedTemplate = await LoadTemplateForDtoAsync(template.Id, cancellationToken);
        return GridViewTemplateMapper.ToDto(savedTemplate, currentEmployeeId);
    }

    public async Task<GridViewTemplateDto?> UpdateTemplateAsync(
        int id,
        GridViewTemplateMutationData templateData,
        int currentEmployeeId,
        CancellationToken cancellationToken = default)
    {
        // Shares are included so the existing set can be removed below. A missing id returns null
        // instead of throwing.
        var template = await _context.GridViewTemplates
            .Include(x => x.Shares)
            .FirstOrDefaultAsync(x => x.Id == id, cancellationToken);

        if (template is null)
        {
            return null;
        }

        template.StorageKey = templateData.StorageKey;
        template.Name = templateData.Name;
        template.PayloadJson = templateData.PayloadJson;
        template.Visibility = templateData.Visibility;
        var now = _timeProvider.GetUtcNow().UtcDateTime;
        template.UpdatedAt = now;

        // All current shares are deleted and rebuilt from SharedEmployeeIds, so even unchanged
        // shares get a fresh CreatedAt. For example, going from shares {5, 7} to {7, 9} deletes
        // both rows and inserts new rows for 7 and 9.
        if (template.Shares.Count > 0)
        {
            _context.GridViewTemplateShares.RemoveRange(template.Shares);
            template.Shares.Clear();
        }

        foreach (var employeeId in templateData.SharedEmployeeIds)
        {
            template.Shares.Add(new GridViewTemplateShare
            {
                EmployeeId = employeeId,
                CreatedAt = now,
            });
        }

        // One save writes the field changes, the share deletions and the share inserts together.
        await _context.SaveChangesAsync(cancellationToken);

        var savedTemplate = await LoadTemplateForDtoAsync(template.Id, cancellationToken);
        return GridViewTemplateMapper.ToDto(savedTemplate, currentEmployeeId);
    }

    public async Task<bool> DeleteTemplateAsync(int id, CancellationToken cancellationToken = default)
    {
        // Returns false for an unknown id without saving.
        var template = await _context.GridViewTemplates.FirstOrDefaultAsync(x => x.Id == id, cancellationToken);
        if (template is null)
        {
            return false;
        }

        _context.GridViewTemplates.Remove(template);
        await _context.SaveChangesAsync(cancellationToken);
        return true;
    }

    public async Task<int> DeleteTemplatesByStorageKeyAsync(
        int ownerEmployeeId,
        string storageKey,
        CancellationToken cancellationToken = default)
    {
        // Collects every template of one owner under one storage key. The method returns how many
        // were deleted, or 0 without saving when none match.
        var templates = await _context.GridViewTemplates
            .Where(x => x.OwnerEmployeeId == ownerEmployeeId && x.StorageKey == storageKey)
            .ToListAsync(cancellationToken);

        if (templates.Count == 0)
        {
            return 0;
        }

        _context.GridViewTemplates.RemoveRange(templates);
        await _context.SaveChangesAsync(cancellationToken);
        return templates.Count;
    }

    /// <summary>
    /// Called only after a save in this class. It throws InvalidOperationException naming the id if
    /// no template has that id.
    /// </summary>
    private async Task<GridViewTemplate> LoadTemplateForDtoAsync(int templateId, CancellationToken cancellationToken)
    {
        var template = await _context.GridViewTemplates
            .AsNoTracking()
            .Include(x => x.OwnerEmployee)
            .Include(x => x.Shares)
            .ThenInclude(x => x.Employee)
            .FirstOrDefaultAsync(x => x.Id == templateId, cancellationToken);

        return template is not null
            ? template
            : throw new InvalidOperationException($"Fant ikke visningsmal med id {templateId}.");
    }
}
