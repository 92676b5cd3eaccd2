/*
 * Lets queries use a person's full name, the first and last name joined by one space.
 * QueryExpansion expands FullName to FullNameRule, and FullName throws if it is called directly.
 */
using System.Linq.Expressions;
using BririNia.Domain.Model;

namespace BririNia.Persistence.DataAccess.Common;

internal static class PersonNameProjection
{
    internal static readonly Expression<Func<Person, string>> FullNameRule = person => person.FirstName + " " + person.LastName;

    [ExpandsTo(nameof(FullNameRule))]
    internal static string FullName(Person person) =>
        throw QueryExpansion.PlaceholderCalled(nameof(PersonNameProjection), nameof(FullName));
}
