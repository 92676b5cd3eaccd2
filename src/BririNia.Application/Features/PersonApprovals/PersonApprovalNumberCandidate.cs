/*
 * A number outcome status; Number defaults to null when it is not given.
 */
namespace BririNia.Application.Features.PersonApprovals;

public sealed record PersonApprovalNumberCandidate(PersonApprovalNumberCandidateStatus Status, string? Number = null);
