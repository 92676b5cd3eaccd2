/*
 * Tests the person-photo repository and query together on one SQLite context. The person starts
 * with no photo, and a second publish replaces the first rather than adding a row. The query then
 * returns the latest format with the picture as base64. Deleting reports true once and then false.
 */
using BririNia.Application.Features.Persons;
using BririNia.Domain.Model;
using BririNia.UnitTest.TestSupport;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;

namespace BririNia.UnitTest.Features.Persons;

public class PersonPhotoTests
{
    private static CancellationToken Ct => TestContext.Current.CancellationToken;

    [Fact]
    public async Task PublishPhotoAsync_StoresOrReplacesThePhotoThatGetPersonPhotoReadsAndDeleteRemoves()
    {
        var dbContext = TestCertContextFactory.CreateSqlite();
        var person = new Person { FirstName = "Kari", LastName = "Nordmann" };
        dbContext.People.Add(person);
        await dbContext.SaveChangesAsync(Ct);
        var services = TestServiceProviderFactory.Create(dbContext);
        var repository = services.GetRequiredService<IPersonPhotoRepository>();
        var query = services.GetRequiredService<IPersonPhotoQuery>();

        (await query.GetPersonPhoto(person.Id, Ct)).ShouldBeNull();
        // Two publishes for the same person are expected to leave a single PersonPictures row that
        // holds the later format and bytes.
        await repository.PublishPhotoAsync(person.Id, [1, 2, 3], "png", Ct);
        await repository.PublishPhotoAsync(person.Id, [4, 5], "jpeg", Ct);

        var photo = await query.GetPersonPhoto(person.Id, Ct);
        photo.ShouldNotBeNull();
        (photo.PictureFormat, photo.Picture64).ShouldBe(("jpeg", Convert.ToBase64String([4, 5])));
        (await dbContext.PersonPictures.CountAsync(Ct)).ShouldBe(1);

        (await repository.DeletePersonPhoto(person.Id, Ct)).ShouldBeTrue();
        (await repository.DeletePersonPhoto(person.Id, Ct)).ShouldBeFalse();
        (await query.GetPersonPhoto(person.Id, Ct)).ShouldBeNull();
    }
}
