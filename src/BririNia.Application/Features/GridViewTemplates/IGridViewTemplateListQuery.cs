/*
 * Lists the templates for a visibility scope. The storageKey argument is optional and may be null.
 */
namespace BririNia.Application.Features.GridViewTemplates;

public interface IGridViewTemplateListQuery
{
    Task<List<GridViewTemplateDto>> GetTemplatesAsync(
        GridViewTemplateVisibilityScope scope,
        string? storageKey,
        CancellationToken cancellationToken = default);
}
