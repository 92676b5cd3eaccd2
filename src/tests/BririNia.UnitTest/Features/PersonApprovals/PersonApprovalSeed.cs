/*
 * Builds and saves person-approval test data through EF Core entities: a discipline with one
 * standard, the fixed type and status rows, and person approvals that each carry a certified
 * person. DisciplineAsync adds the discipline and standard, calls ReferenceDataAsync, then adds
 * one approval per number before saving. This order makes the status ids the approvals point at
 * exist by the final save.
 */
using BririNia.Domain.Model;
using BririNia.Domain.Utility;
using BririNia.Persistence.Model;

namespace BririNia.UnitTest.Features.PersonApprovals;

// Person approvals and what they point at, saved through the entities.
internal static class PersonApprovalSeed
{
    /// <summary>
    /// min and max go straight onto the discipline's approval-number bounds. Each string in numbers
    /// becomes one approval under the single standard, so an empty array saves only the discipline,
    /// the standard and the reference rows. When ReferenceDataAsync saves, the pending discipline
    /// and standard are written in that same save.
    /// </summary>
    public static async Task<ApprovalDiscipline> DisciplineAsync(CertContext dbContext, int? min, int? max, params string[] numbers)
    {
        var discipline = new ApprovalDiscipline { Name = "Sveising", MinApprovalNumber = min, MaxApprovalNumber = max };
        var standard = new ApprovalStandard { Name = "NS-EN ISO 9606-1", ApprovalDiscipline = discipline };
        dbContext.AddRange(discipline, standard);
        await ReferenceDataAsync(dbContext);
        dbContext.PersonApprovals.AddRange(numbers.Select(number => Approval(number, standard: standard)));
        await dbContext.SaveChangesAsync(TestContext.Current.CancellationToken);
        return discipline;
    }

    public static async Task ReferenceDataAsync(CertContext dbContext)
    {
        // Checking both the tracked entries and the database means repeated calls in one test add
        // the fixed-id type and status rows only once.
        if (dbContext.ApprovalStatus.Local.Count == 0 && !dbContext.ApprovalStatus.Any())
        {
            dbContext.AddRange(
                new ApprovalType { Id = ApprovalTypeId.PersonApproval, Code = "PS", Name = "Personsertifikat" },
                new ApprovalStatus { Id = 1, Name = "Gyldig" },
                new ApprovalStatus { Id = 2, Name = "Ugyldig" });
            await dbContext.SaveChangesAsync(TestContext.Current.CancellationToken);
        }
    }

    /// <summary>
    /// The name comes from the person when one is given, for example "Kari Nordmann", and otherwise
    /// from the number, for example "Sertifikat 17". Without a person, each call creates a new Kari
    /// Nordmann, so approvals never share a person by default. statusId defaults to 1, the "Gyldig"
    /// row that ReferenceDataAsync seeds.
    /// </summary>
    public static PersonApproval Approval(
        string number,
        CertifiedPerson? person = null,
        ApprovalStandard? standard = null,
        int statusId = 1) => new()
    {
        Number = number,
        Name = person is null ? $"Sertifikat {number}" : $"{person.FirstName} {person.LastName}",
        ApprovalTypeId = ApprovalTypeId.PersonApproval,
        ApprovalStatusId = statusId,
        CertifiedPerson = person ?? new CertifiedPerson { FirstName = "Kari", LastName = "Nordmann" },
        Standard = standard
    };
}
