/*
 * Immutable record of approval fields used in revision portfolio updates: routing mode, head of
 * research, officers, control project, status, RevocedDate, revision flag and renewal intent.
 */
using BririNia.Domain.Utility;

namespace BririNia.Application.Features.ProductApprovals;

public sealed record ProductApprovalRevisionPortfolioApprovalFact(
    int Id,
    int? HeadOfResearchId,
    RevisionPortfolioRoutingMode RoutingMode,
    int? RevisionOfficerId,
    int? QualityAssurerId,
    int? ControlProjectId,
    int ApprovalStatusId,
    DateTime? RevocedDate,
    bool UnderRevision,
    RenewalIntent? RenewalIntent);
