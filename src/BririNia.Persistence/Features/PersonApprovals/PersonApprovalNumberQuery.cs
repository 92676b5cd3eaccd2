/*
 * Proposes the next approval number for a discipline without storing it. A status is returned
 * instead of a number when the discipline is missing, lacks a minimum, or has a maximum below the
 * minimum. Otherwise every non-empty number already used by approvals tied to the discipline,
 * directly or through their standard, is collected. The highest number that parses is increased by
 * one, and the result is checked against the maximum and returned as zero-padded text.
 */
using System.Globalization;
using BririNia.Application.Features.PersonApprovals;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.PersonApprovals;

public sealed class PersonApprovalNumberQuery(CertContext dbContext)
    : IPersonApprovalNumberQuery
{
    private readonly CertContext _dbContext = dbContext;

    public async Task<PersonApprovalNumberCandidate> GetNextNumberCandidateAsync(
        Int32 approvalDisciplineId,
        CancellationToken cancellationToken)
    {
        var discipline = await _dbContext.ApprovalDisciplines
            .FirstOrDefaultAsync(c => c.Id == approvalDisciplineId, cancellationToken);

        if (discipline == null)
            return new(PersonApprovalNumberCandidateStatus.DisciplineNotFound, null);

        if (!discipline.MinApprovalNumber.HasValue)
            return new(PersonApprovalNumberCandidateStatus.MissingMinApprovalNumber, null);

        var minNumber = discipline.MinApprovalNumber.Value;
        var maxNumber = discipline.MaxApprovalNumber;

        // A missing maximum means no upper bound, and a maximum equal to the minimum allows
        // exactly one number.
        if (maxNumber.HasValue && maxNumber.Value < minNumber)
            return new(PersonApprovalNumberCandidateStatus.InvalidRange, null);

        var usedNumbers = await _dbContext.PersonApprovals
            .AsNoTracking()
            .Where(approval =>
                (approval.ApprovalDisciplineId == approvalDisciplineId ||
                 approval.Standard != null &&
                 approval.Standard.ApprovalDisciplineId == approvalDisciplineId) &&
                approval.Number != null &&
                approval.Number != string.Empty)
            .Select(approval => approval.Number)
            .ToListAsync(cancellationToken);

        // Text that is not an integer is skipped, while zero-padded values such as "00042" parse
        // as 42.
        var parsedNumbers = usedNumbers
            .Select(ParseApprovalNumber)
            .Where(number => number.HasValue)
            .Select(number => number!.Value);

        var lastNumber = parsedNumbers.Any()
            ? parsedNumbers.Max()
            : (Int32?)null;

        // With min 100 and used numbers 42 and 150, the result is 151. With only 42 used, it is
        // 100 because values below the minimum are ignored. Gaps below the highest number are
        // never reused.
        var nextValue = lastNumber.HasValue && lastNumber.Value >= minNumber
            ? lastNumber.Value + 1
            : minNumber;

        // With a maximum of 150 and 150 already used, 151 exceeds the range and no number is
        // offered.
        if (maxNumber.HasValue && nextValue > maxNumber.Value)
            return new(PersonApprovalNumberCandidateStatus.RangeExhausted, null);

        // D5 pads to at least five digits: 151 becomes "00151", while 123456 keeps all six digits.
        return new(
            PersonApprovalNumberCandidateStatus.Available,
            nextValue.ToString(
                "D5",
                CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Returns null for null or non-integer text, so such numbers drop out of the maximum.
    /// </summary>
    private static Int32? ParseApprovalNumber(
        String? number)
    {
        return Int32.TryParse(number, out var parsedNumber)
            ? parsedNumber
            : null;
    }
}
