/*
 * Saving a second Gtin with the same Number on SQLite raises a DbUpdateException. The classifier
 * recognises it from its index name and table.column form, and returns false for a target that
 * does not match.
 */
using BririNia.Domain.Model;
using BririNia.Persistence.Reliability;
using BririNia.UnitTest.TestSupport;
using Microsoft.EntityFrameworkCore;
using Shouldly;

namespace BririNia.UnitTest.Reliability;

public class PersistenceErrorClassifierTests
{
    [Fact]
    public async Task IsExpectedUniqueConstraintViolation_RecognisesSqliteUniqueIndexByItsTarget()
    {
        await using var dbContext = TestCertContextFactory.CreateSqlite();
        dbContext.Gtins.Add(new Gtin { Number = "7090000000001" });
        await dbContext.SaveChangesAsync(TestContext.Current.CancellationToken);
        dbContext.Gtins.Add(new Gtin { Number = "7090000000001" });

        var exception = await Should.ThrowAsync<DbUpdateException>(
            () => dbContext.SaveChangesAsync(TestContext.Current.CancellationToken));

        // The first save succeeded, so this exception comes only from the unique index on Number.
        PersistenceErrorClassifier.IsExpectedUniqueConstraintViolation(exception, "IX_Gtins_Number", "Gtins.Number").ShouldBeTrue();
        PersistenceErrorClassifier.IsExpectedUniqueConstraintViolation(exception, "Nobbs.Number").ShouldBeFalse();
    }
}
