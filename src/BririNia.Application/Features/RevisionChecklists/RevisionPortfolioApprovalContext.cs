/*
 * An approval's type, optional head of research and revision officer ids, and routing mode.
 */
using BririNia.Domain.Utility;

namespace BririNia.Application.Features.RevisionChecklists;

public sealed record RevisionPortfolioApprovalContext(
    int ApprovalId,
    ApprovalTypeId ApprovalTypeId,
    int? HeadOfResearchId,
    int? RevisionOfficerId,
    RevisionPortfolioRoutingMode RoutingMode);
