/*
 * Picks the next free approval number for an approval discipline. It reads the discipline's
 * minimum and maximum. It then gathers every non-empty person approval number and every claimed
 * number, parses them, keeps those inside the range and takes the highest. The candidate is one
 * above that, or the minimum when none fall in range. A missing discipline, a missing minimum, an
 * inverted range or an exhausted range returns a status instead of a number.
 */
using BririNia.Application.Features.PersonApprovals;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.PersonApprovals;

internal static class PersonApprovalNumberRange
{
    internal static async Task<PersonApprovalNumberCandidate> FindNextAsync(
        CertContext context,
        int approvalDisciplineId,
        CancellationToken cancellationToken)
    {
        var discipline = await context.ApprovalDisciplines
            .AsNoTracking()
            .Where(value => value.Id == approvalDisciplineId)
            .Select(value => new
            {
                value.MinApprovalNumber,
                value.MaxApprovalNumber
            })
            .FirstOrDefaultAsync(cancellationToken);

        if (discipline is null)
        {
            return new PersonApprovalNumberCandidate(
                PersonApprovalNumberCandidateStatus.ApprovalDisciplineNotFound);
        }

        // A null minimum gives no starting point, so the range counts as incomplete; a null
        // maximum means no upper bound.
        if (discipline.MinApprovalNumber is not int minNumber)
        {
            return new PersonApprovalNumberCandidate(
                PersonApprovalNumberCandidateStatus.ApprovalDisciplineRangeIncomplete);
        }

        var maxNumber = discipline.MaxApprovalNumber;
        if (maxNumber is int maxValue && maxValue < minNumber)
        {
            return new PersonApprovalNumberCandidate(
                PersonApprovalNumberCandidateStatus.ApprovalDisciplineRangeInvalid);
        }

        var approvalNumbers = await context.PersonApprovals
            .AsNoTracking()
            .Where(approval => approval.Number != null && approval.Number != string.Empty)
            .Select(approval => approval.Number!)
            .ToListAsync(cancellationToken);
        var claimedNumbers = await context.PersonApprovalNumberClaims
            .AsNoTracking()
            .Select(claim => claim.Number)
            .ToListAsync(cancellationToken);

        var lastNumber = approvalNumbers
            .Concat(claimedNumbers)
            .Select(Parse)
            .Where(number => number >= minNumber && (maxNumber is null || number <= maxNumber))
            .Max();

        // Max over an empty or all-null sequence gives null, and null + 1 stays null, so the
        // minimum is used; for example, min 100 and highest 104 give 105.
        var nextNumber = lastNumber + 1 ?? minNumber;
        if (maxNumber is not null && nextNumber > maxNumber.Value)
        {
            return new PersonApprovalNumberCandidate(
                PersonApprovalNumberCandidateStatus.ApprovalDisciplineRangeExhausted);
        }

        // D5 pads to at least five digits, so 42 becomes 00042.
        return new PersonApprovalNumberCandidate(
            PersonApprovalNumberCandidateStatus.Available,
            nextNumber.ToString("D5", System.Globalization.CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// NumberStyles.None accepts digits only, so signs, spaces, letters or values beyond int range
    /// give null and are ignored.
    /// </summary>
    private static int? Parse(string number) =>
        int.TryParse(
            number,
            System.Globalization.NumberStyles.None,
            System.Globalization.CultureInfo.InvariantCulture,
            out var parsed)
            ? parsed
            : null;
}
