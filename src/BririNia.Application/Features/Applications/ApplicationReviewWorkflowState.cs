/*
 * The state that IApplicationReviewWorkflowRepository.GetStateAsync returns: type, status,
 * processed approval, archive time and assignee.
 */
using BririNia.Domain.Utility;

namespace BririNia.Application.Features.Applications;

public sealed record ApplicationReviewWorkflowState(
    Guid Id,
    ApprovalTypeId ApprovalTypeId,
    ApplicationStatus Status,
    int? ProcessedApprovalId,
    DateTime? ArchivedAt,
    int? AssignedHeadOfResearchId);
