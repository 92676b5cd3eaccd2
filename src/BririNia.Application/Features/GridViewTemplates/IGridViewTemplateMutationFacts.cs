/*
 * Lookups around template changes: name clashes for one owner and storage key, active employees by
 * normalized email, and a template's owner.
 */
namespace BririNia.Application.Features.GridViewTemplates;

public interface IGridViewTemplateMutationFacts
{
    Task<bool> TemplateNameExistsAsync(
        int ownerEmployeeId,
        string storageKey,
        string name,
        int? currentTemplateId,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<GridViewTemplateSharedEmployee>> GetActiveEmployeesByNormalizedEmailAsync(
        IReadOnlyCollection<string> normalizedEmails,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns null when no ownership record is found for that id.
    /// </summary>
    Task<GridViewTemplateOwnership?> GetTemplateOwnershipAsync(int id, CancellationToken cancellationToken = default);
}
