/*
 * Template writes. Create and update take mutation data plus the acting employee id; deletes go by
 * template id, or by owner and storage key.
 */
namespace BririNia.Application.Features.GridViewTemplates;

public interface IGridViewTemplateRepository
{
    Task<GridViewTemplateDto> CreateTemplateAsync(
        GridViewTemplateMutationData templateData,
        int currentEmployeeId,
        CancellationToken cancellationToken = default);

    Task<GridViewTemplateDto?> UpdateTemplateAsync(
        int id,
        GridViewTemplateMutationData templateData,
        int currentEmployeeId,
        CancellationToken cancellationToken = default);

    Task<bool> DeleteTemplateAsync(int id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns an int count rather than a bool, because one storage key can match several
    /// templates.
    /// </summary>
    Task<int> DeleteTemplatesByStorageKeyAsync(
        int ownerEmployeeId,
        string storageKey,
        CancellationToken cancellationToken = default);
}
