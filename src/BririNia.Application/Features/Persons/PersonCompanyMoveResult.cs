/*
 * Result of moving a person between companies: an outcome and the updated person details, which
 * default to null.
 */
namespace BririNia.Application.Features.Persons;

public sealed record PersonCompanyMoveResult(PersonCompanyMoveOutcome Outcome, PersonDetailsDto? Person = null);

public enum PersonCompanyMoveOutcome
{
    Success,
    NotFound,
    FromCompanyLinkNotFound,
    ToCompanyNotFound
}
