/*
 * Checklist reads, filtered or by id, plus existence checks for a product approval, a person
 * approval, and any checklist on an approval; the filter may be null.
 */
namespace BririNia.Application.Features.RevisionChecklists;

public interface IRevisionChecklistQuery
{
    Task<List<RevisionChecklistDto>> GetRevisionChecklistsAsync(RevisionChecklistFilterDto? filter = null, CancellationToken cancellationToken = default);

    Task<RevisionChecklistDto?> GetRevisionChecklistAsync(int id, CancellationToken cancellationToken = default);

    Task<bool> ProductApprovalExistsAsync(int approvalId, CancellationToken cancellationToken = default);

    Task<bool> PersonApprovalExistsAsync(int approvalId, CancellationToken cancellationToken = default);

    Task<bool> AnyChecklistForApprovalAsync(int approvalId, CancellationToken cancellationToken = default);
}
