/*
 * Lookups for an approval's revision portfolio checklist: its routing context, any existing
 * checklist, and the five-year template for an approval type, each nullable.
 */
using BririNia.Domain.Utility;

namespace BririNia.Application.Features.RevisionChecklists;

public interface IRevisionPortfolioChecklistQuery
{
    Task<RevisionPortfolioApprovalContext?> GetApprovalContextAsync(int approvalId, CancellationToken cancellationToken = default);

    Task<RevisionChecklistDto?> GetExistingChecklistAsync(int approvalId, CancellationToken cancellationToken = default);

    Task<RevisionChecklistTemplateDto?> GetFiveYearTemplateAsync(ApprovalTypeId approvalTypeId, CancellationToken cancellationToken = default);
}
