/*
 * Loads one person's details: first the person row, returning null when it is absent, then that
 * person's company links with their companies sorted by link id, and maps both into the details
 * DTO.
 */
using System.Linq;
using System.Linq.Expressions;
using BririNia.Application.Features.Persons;
using BririNia.Domain.Model;
using BririNia.Persistence.Model;
using BririNia.Persistence.DataAccess.Common;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.Persons;

internal static class PersonDetailsLoader
{
    internal static async Task<PersonDetailsDto?> LoadAsync(
        CertContext context,
        int id,
        CancellationToken cancellationToken)
    {
        var person = await context.People
            .AsNoTracking()
            .SingleOrDefaultAsync(candidate => candidate.Id == id, cancellationToken);
        if (person is null) return null;

        // Filtering on the id argument gives the same rows as filtering on person.Id, since the
        // first query matched on that id.
        var links = await context.CompanyPeople
            .AsNoTracking()
            .Include(link => link.Company)
            .Where(link => link.PersonId == id)
            .OrderBy(link => link.Id)
            .ToListAsync(cancellationToken);

        return PersonMapper.ToPersonDetailsDto(person, links);
    }
}
