/*
 * Lists checklist templates, optionally for one approval type, or loads one by id with a nullable
 * result.
 */
using BririNia.Domain.Utility;

namespace BririNia.Application.Features.RevisionChecklists;

public interface IRevisionChecklistTemplateQuery
{
    Task<List<RevisionChecklistTemplateDto>> GetTemplatesAsync(ApprovalTypeId? approvalTypeId = null, CancellationToken cancellationToken = default);

    Task<RevisionChecklistTemplateDto?> GetTemplateAsync(int id, CancellationToken cancellationToken = default);
}
