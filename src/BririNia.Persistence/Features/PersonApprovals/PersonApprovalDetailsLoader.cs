/*
 * Builds the details of one person approval and holds the rules for its discipline. LoadAsync
 * reads the approval with its person, employer, standard with discipline, and level, then the
 * person's company links and the approval's scopes, and passes all three to the mapper. The
 * discipline rules, in the name, the id and the filter alike, take the approval's own discipline
 * first and fall back to the standard's.
 */
using System.Linq;
using System.Linq.Expressions;
using BririNia.Application.Features.PersonApprovals;
using BririNia.Domain.Model;
using BririNia.Persistence.Model;
using BririNia.Persistence.DataAccess.Common;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.PersonApprovals;

internal static class PersonApprovalDetailsLoader
{
    internal static async Task<PersonApprovalDto?> LoadAsync(
        CertContext context,
        int id,
        CancellationToken cancellationToken)
    {
        // SingleOrDefaultAsync throws if more than one row matches the id, rather than picking
        // one.
        var personApproval = await context.PersonApprovals
            .AsNoTracking()
            .Include(approval => approval.CertifiedPerson)
            .Include(approval => approval.Employer)
            .Include(approval => approval.Standard).ThenInclude(standard => standard != null ? standard.ApprovalDiscipline : null)
            .Include(approval => approval.Level)
            .SingleOrDefaultAsync(approval => approval.Id == id, cancellationToken);
        if (personApproval is null) return null;

        // The queries are awaited one after another because one context does not allow concurrent
        // operations.
        var companyLinks = await context.CompanyPeople
            .AsNoTracking()
            .Include(link => link.Company)
            .Where(link => link.PersonId == personApproval.CertifiedPersonId)
            .OrderBy(link => link.Id)
            .ToListAsync(cancellationToken);

        // The scopes come back sorted by scope name, so the mapper receives them in alphabetical
        // order.
        var scopes = await context.PersonApprovalScopes
            .AsNoTracking()
            .Include(scope => scope.Scope)
            .Where(scope => scope.PersonApprovalId == personApproval.Id)
            .OrderBy(scope => scope.Scope!.Name)
            .ToListAsync(cancellationToken);

        return PersonApprovalMapper.ToPersonApprovalDto(personApproval, companyLinks, scopes);
    }
}

internal static class PersonApprovalDisciplineRules
{
    /// <summary>
    /// Example: with no own discipline and a standard whose discipline is named X, the result is X;
    /// with neither, the caller's noDiscipline text is returned.
    /// </summary>
    internal static readonly Expression<Func<PersonApproval, string, string>> NameRule =
        (approval, noDiscipline) => approval.ApprovalDiscipline != null
            ? approval.ApprovalDiscipline.Name
            : approval.Standard != null && approval.Standard.ApprovalDiscipline != null
                ? approval.Standard.ApprovalDiscipline.Name
                : noDiscipline;

    /// <summary>
    /// Yields 0 when neither the approval nor its standard has a discipline.
    /// </summary>
    internal static readonly Expression<Func<PersonApproval, int>> IdRule =
        approval => approval.ApprovalDisciplineId
            ?? (approval.Standard != null && approval.Standard.ApprovalDiscipline != null
                ? approval.Standard.ApprovalDiscipline.Id
                : 0);

    [ExpandsTo(nameof(NameRule))]
    internal static string Name(PersonApproval approval, string noDiscipline) => throw QueryExpansion.PlaceholderCalled(nameof(PersonApprovalDisciplineRules), nameof(Name));

    [ExpandsTo(nameof(IdRule))]
    internal static int Id(PersonApproval approval) => throw QueryExpansion.PlaceholderCalled(nameof(PersonApprovalDisciplineRules), nameof(Id));

    internal static IQueryable<PersonApproval> WhereDiscipline(this IQueryable<PersonApproval> query, int? disciplineId)
    {
        // The standard's discipline counts only when the approval has none of its own: an approval
        // with discipline 3 on a standard of discipline 5 matches filter 3 but not 5, the same
        // precedence as IdRule.
        return disciplineId is null
            ? query
            : query.Where(approval => approval.ApprovalDisciplineId == disciplineId
                || (approval.ApprovalDisciplineId == null
                    && approval.Standard != null
                    && approval.Standard.ApprovalDisciplineId == disciplineId));
    }
}
