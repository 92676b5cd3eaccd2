/*
 * Reads and writes revision checklist templates, each made of numbered sections that hold ordered
 * tasks, using the EF Core context. Reads use no-tracking queries that eagerly load sections and
 * tasks, and MapToDto turns the loaded entities into DTOs. Create and update both pass submitted
 * sections through DedupeAndRenumberSections and then MapSectionFromDto before saving, and update
 * replaces a template's whole section list instead of merging it. The class also answers portfolio
 * lookups: approval context comes straight from ProductApprovals, while the existing checklist is
 * delegated to the injected checklist query.
 */
using BririNia.Domain.Model;
using BririNia.Domain.Utility;
using BririNia.Persistence.Model;
using BririNia.Persistence.Model.Entities;
using BririNia.Application.Features.RevisionChecklists;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.RevisionChecklists;

/// <summary>
/// One class serves three interfaces over a shared context; the injected checklist query is used
/// only by GetExistingChecklistAsync.
/// </summary>
public class RevisionChecklistTemplateRepository(
    CertContext context,
    IRevisionChecklistQuery checklistQuery) : IRevisionChecklistTemplateQuery, IRevisionChecklistTemplateRepository, IRevisionPortfolioChecklistQuery
{
    private readonly CertContext _context = context;
    private readonly IRevisionChecklistQuery _checklistQuery = checklistQuery;

    public async Task<List<RevisionChecklistTemplateDto>> GetTemplatesAsync(ApprovalTypeId? approvalTypeId = null, CancellationToken cancellationToken = default)
    {
        // The Include chain loads sections and their tasks, so MapToDto has them to map; without
        // it the DTOs would carry empty section lists.
        IQueryable<RevisionChecklistTemplate> query = _context.RevisionChecklistTemplates
            .AsNoTracking()
            .Include(t => t.Sections)
            .ThenInclude(s => s.Tasks);

        if (approvalTypeId.HasValue)
        {
            // The filter is added only when a type is given, so a null argument returns every
            // template.
            query = query.Where(t => t.ApprovalTypeId == approvalTypeId.Value);
        }
        // The list is materialized first, so MapToDto runs in memory instead of being translated
        // into SQL.
        return (await query.ToListAsync(cancellationToken)).Select(MapToDto).ToList();
    }

    public async Task<RevisionChecklistTemplateDto?> GetTemplateAsync(int id, CancellationToken cancellationToken = default)
    {
        // A missing id gives null rather than an exception.
        var template = await GetTemplateEntityAsync(id, cancellationToken);
        if (template == null)
        {
            return null;
        }
        return MapToDto(template);
    }

    public async Task<RevisionChecklistTemplateDto> CreateTemplateAsync(RevisionChecklistTemplateUpdateDto dto, CancellationToken cancellationToken = default)
    {
        var template = new RevisionChecklistTemplate
        {
            ApprovalTypeId = dto.ApprovalTypeId,
            Name = dto.Name,
            Description = dto.Description,
            ExternalTitle = dto.ExternalTitle,
            ExternalDescription = dto.ExternalDescription
        };

        // Duplicate section numbers are dropped and the survivors renumbered from 1; for example,
        // submitted numbers 2, 2, 5 keep the first 2 and the 5, which become 1 and 2.
        foreach (var sectionDto in DedupeAndRenumberSections(dto.Sections))
        {
            template.Sections.Add(MapSectionFromDto(sectionDto));
        }

        _context.RevisionChecklistTemplates.Add(template);
        // Saving inserts the template together with its sections and tasks, and the generated key
        // is set on the entity, so the returned DTO carries the new Id.
        await _context.SaveChangesAsync(cancellationToken);

        return MapToDto(template);
    }

    public async Task<RevisionPortfolioApprovalContext?> GetApprovalContextAsync(int approvalId, CancellationToken cancellationToken = default)
    {
        // The approval is projected straight into the context record; SingleOrDefaultAsync gives
        // null when no approval has this id.
        return await _context.ProductApprovals
            .AsNoTracking()
            .Where(approval => approval.Id == approvalId)
            .Select(approval => new RevisionPortfolioApprovalContext(
                approval.Id,
                approval.ApprovalTypeId,
                approval.HeadOfResearchId,
                approval.RevisionOfficerId,
                approval.RevisionPortfolioRoutingMode))
            .SingleOrDefaultAsync(cancellationToken);
    }

    public async Task<RevisionChecklistDto?> GetExistingChecklistAsync(int approvalId, CancellationToken cancellationToken = default)
    {
        var checklists = await _checklistQuery.GetRevisionChecklistsAsync(new RevisionChecklistFilterDto
        {
            ApprovalId = approvalId
        }, cancellationToken);

        // Active checklists win first, then the latest CreatedDate, then the highest Id as a final
        // tie-breaker; an approval with no checklists gives null.
        return checklists
            .OrderByDescending(checklist => checklist.IsActive)
            .ThenByDescending(checklist => checklist.CreatedDate)
            .ThenByDescending(checklist => checklist.Id)
            .FirstOrDefault();
    }

    public async Task<RevisionChecklistTemplateDto?> GetFiveYearTemplateAsync(ApprovalTypeId approvalTypeId, CancellationToken cancellationToken = default)
    {
        var template = await _context.RevisionChecklistTemplates
            .AsNoTracking()
            .Include(t => t.Sections)
            .ThenInclude(s => s.Tasks)
            .Where(candidate => candidate.Name != null && candidate.Name.Contains("5-års"))
            .OrderByDescending(candidate => candidate.ApprovalTypeId == approvalTypeId)
            .ThenByDescending(candidate => candidate.ApprovalTypeId == ApprovalTypeId.Renewal)
            .ThenBy(candidate => candidate.Id)
            .FirstOrDefaultAsync(cancellationToken);

        return template == null ? null : MapToDto(template);
    }

    public async Task<RevisionChecklistTemplateDto?> UpdateTemplateAsync(int id, RevisionChecklistTemplateUpdateDto dto, CancellationToken cancellationToken = default)
    {
        // This query is tracked, unlike the read paths, so that the property changes and section
        // removals below are written by SaveChangesAsync.
        var template = await _context.RevisionChecklistTemplates
            .Include(t => t.Sections)
            .ThenInclude(s => s.Tasks)
            .FirstOrDefaultAsync(t => t.Id == id, cancellationToken);

        if (template == null)
        {
            return null;
        }

        template.Name = dto.Name;
        template.Description = dto.Description;
        template.ExternalTitle = dto.ExternalTitle;
        template.ExternalDescription = dto.ExternalDescription;
        template.ApprovalTypeId = dto.ApprovalTypeId;

        // Existing sections are marked for deletion and the navigation list emptied, so the
        // template ends up holding only the submitted sections, all as new rows.
        _context.RevisionChecklistTemplateSections.RemoveRange(template.Sections);
        template.Sections.Clear();

        foreach (var sectionDto in DedupeAndRenumberSections(dto.Sections))
        {
            var section = MapSectionFromDto(sectionDto);
            // The foreign key is set explicitly to the existing template's id.
            section.RevisionChecklistTemplateId = template.Id;
            template.Sections.Add(section);
        }

        // One save applies the scalar changes, the deletions and the inserts together.
        await _context.SaveChangesAsync(cancellationToken);

        return MapToDto(template);
    }

    /// <summary>
    /// Drops template sections that reuse an existing section number and renumbers
    /// the remaining sections in submission order. The first occurrence of a number wins.
    /// </summary>
    private static List<RevisionChecklistTemplateSectionDto> DedupeAndRenumberSections(
        IEnumerable<RevisionChecklistTemplateSectionDto> sections)
    {
        // HashSet.Add returns false for a number already seen, so only the first section with each
        // number is kept, in submission order.
        var seenNumbers = new HashSet<int>();
        var kept = new List<RevisionChecklistTemplateSectionDto>();

        foreach (var section in sections)
        {
            if (seenNumbers.Add(section.SectionNumber))
            {
                kept.Add(section);
            }
        }

        // Renumbering writes into the submitted DTO objects themselves, so the caller's section
        // list sees the new numbers.
        for (var index = 0; index < kept.Count; index++)
        {
            kept[index].SectionNumber = index + 1;
        }

        return kept;
    }

    /// <summary>
    /// Builds a fresh section entity with new tasks; the parent template id is left unset here and
    /// comes from the caller.
    /// </summary>
    private static RevisionChecklistTemplateSection MapSectionFromDto(RevisionChecklistTemplateSectionDto dto)
    {
        var section = new RevisionChecklistTemplateSection
        {
            SectionNumber = dto.SectionNumber,
            Title = dto.Title,
            ExternalTitle = dto.ExternalTitle,
            ExternalDescription = dto.ExternalDescription,
            IsLocked = dto.IsLocked
        };

        // Task Order values are copied as submitted and not renumbered; MapToDto later sorts tasks
        // by them.
        foreach (var task in dto.Tasks)
        {
            section.Tasks.Add(new RevisionChecklistTemplateTask
            {
                ExternalDescription = task.ExternalDescription,
                Description = task.Description,
                IsInternal = task.IsInternal,
                AssignedTo = task.AssignedTo,
                IsLocked = task.IsLocked,
                Order = task.Order,
                ProjectLeaderApproved = task.ProjectLeaderApproved,
                QualityAssurerApproved = task.QualityAssurerApproved,
                RequiresDocument = task.RequiresDocument,
                DueDaysFromStart = task.DueDaysFromStart
            });
        }

        return section;
    }

    /// <summary>
    /// Loads one template with its sections and tasks, without tracking; GetTemplateAsync is its
    /// caller.
    /// </summary>
    private async Task<RevisionChecklistTemplate?> GetTemplateEntityAsync(int id, CancellationToken cancellationToken = default)
    {
        return await _context.RevisionChecklistTemplates
            .AsNoTracking()
            .Include(t => t.Sections)
            .ThenInclude(s => s.Tasks)
            .FirstOrDefaultAsync(t => t.Id == id, cancellationToken);
    }

    /// <summary>
    /// Sections are sorted by SectionNumber and tasks by Order, so the DTO order does not depend on
    /// the order in which rows were loaded.
    /// </summary>
    private static RevisionChecklistTemplateDto MapToDto(RevisionChecklistTemplate t)
    {
        return new RevisionChecklistTemplateDto
        {
            Id = t.Id,
            ApprovalTypeId = t.ApprovalTypeId,
            Name = t.Name,
            Description = t.Description,
            ExternalTitle = t.ExternalTitle,
            ExternalDescription = t.ExternalDescription,
            Sections = t.Sections.OrderBy(s => s.SectionNumber).Select(s => new RevisionChecklistTemplateSectionDto
            {
                SectionNumber = s.SectionNumber,
                Title = s.Title,
                ExternalTitle = s.ExternalTitle,
                ExternalDescription = s.ExternalDescription,
                IsLocked = s.IsLocked,
                Tasks = s.Tasks.OrderBy(x => x.Order).Select(task => new RevisionChecklistTemplateTaskDto
                {
                    Description = task.Description,
                    ExternalDescription = task.ExternalDescription,
                    IsInternal = task.IsInternal,
                    AssignedTo = task.AssignedTo,
                    ProjectLeaderApproved = task.ProjectLeaderApproved,
                    QualityAssurerApproved = task.QualityAssurerApproved,
                    RequiresDocument = task.RequiresDocument,
                    IsLocked = task.IsLocked,
                    Order = task.Order,
                    DueDaysFromStart = task.DueDaysFromStart
                }).ToList()
            }).ToList()
        };
    }
}
