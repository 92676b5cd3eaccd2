namespace BririNia.Application.Features.PersonApprovals;

// The number query and the number range name the same outcomes in two ways: each pair is one value.
public enum PersonApprovalNumberCandidateStatus
{
    Available,
    DisciplineNotFound,
    MissingMinApprovalNumber,
    InvalidRange,
    RangeExhausted,
    ApprovalDisciplineNotFound = DisciplineNotFound,
    ApprovalDisciplineRangeIncomplete = MissingMinApprovalNumber,
    ApprovalDisciplineRangeInvalid = InvalidRange,
    ApprovalDisciplineRangeExhausted = RangeExhausted
}
