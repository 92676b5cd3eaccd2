/*
 * Reads one person and their company links without change tracking, then maps both into a details
 * DTO, returning null if no person has the id.
 */
using BririNia.Application.Features.Persons;
using BririNia.Domain.Model;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.Persons;

public sealed class PersonDetailsQuery(CertContext dbContext) : IPersonDetailsQuery
{
    public async Task<PersonDetailsDto?> GetPerson(int id, CancellationToken cancellationToken)
    {
        var person = await dbContext.People
            .AsNoTracking()
            .SingleOrDefaultAsync(person => person.Id == id, cancellationToken);

        if (person is null)
        {
            return null;
        }

        // This query runs only once the person exists, and it pulls in each linked company.
        // Sorting by link id gives the mapper a stable order.
        var companyLinks = await dbContext.CompanyPeople
            .AsNoTracking()
            .Include(link => link.Company)
            .Where(link => link.PersonId == id)
            .OrderBy(link => link.Id)
            .ToListAsync(cancellationToken);

        return PersonMapper.ToPersonDetailsDto(person, companyLinks);
    }
}
