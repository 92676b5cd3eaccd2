/*
 * Creates or updates a checklist template from the same input DTO; only the update result may be
 * null.
 */
namespace BririNia.Application.Features.RevisionChecklists;

public interface IRevisionChecklistTemplateRepository
{
    Task<RevisionChecklistTemplateDto> CreateTemplateAsync(RevisionChecklistTemplateUpdateDto dto, CancellationToken cancellationToken = default);

    Task<RevisionChecklistTemplateDto?> UpdateTemplateAsync(int id, RevisionChecklistTemplateUpdateDto dto, CancellationToken cancellationToken = default);
}
