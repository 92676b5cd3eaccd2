/*
 * Answers whether a person with a given Id exists, using a database existence check without
 * loading the row.
 */
using BririNia.Application.Features.Persons;
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;

namespace BririNia.Persistence.Features.Persons;

public sealed class PersonMutationFacts : IPersonMutationFacts
{
    private readonly CertContext _dbContext;

    public PersonMutationFacts(CertContext dbContext)
    {
        _dbContext = dbContext;
    }

    public Task<bool> PersonExistsAsync(int id, CancellationToken cancellationToken = default)
    {
        return _dbContext.People.AnyAsync(person => person.Id == id, cancellationToken);
    }
}
