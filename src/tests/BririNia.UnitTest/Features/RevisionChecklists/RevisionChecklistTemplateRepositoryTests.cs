/*
 * Tests the template query and repository on SQLite, starting from the one five-year template that
 * the database is created with. Templates made through CreateTemplateAsync are read back to check
 * that duplicate section numbers are dropped, sections are renumbered and tasks are ordered. The
 * five-year lookup on the portfolio query is checked against templates of several approval types.
 */
using BririNia.Application.Features.RevisionChecklists;
using BririNia.Domain.Utility;
using BririNia.UnitTest.TestSupport;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;

namespace BririNia.UnitTest.Features.RevisionChecklists;

public class RevisionChecklistTemplateRepositoryTests
{
    private static CancellationToken CancellationToken => TestContext.Current.CancellationToken;

    /// <summary>
    /// Builds an update DTO whose sections each carry two tasks, sent in reverse order (Order 2
    /// before Order 1). Reads can therefore be seen to sort by Order. Only the Order 1 task is
    /// assigned to "Innehaver" and marked not internal.
    /// </summary>
    private static RevisionChecklistTemplateUpdateDto Template(string name, ApprovalTypeId type, params (int Number, string Title)[] sections) => new()
    {
        ApprovalTypeId = type,
        Name = name,
        Sections = sections.Select(section => new RevisionChecklistTemplateSectionDto
        {
            SectionNumber = section.Number,
            Title = section.Title,
            Tasks = [new() { Description = $"{section.Title} 2", Order = 2 }, new() { Description = $"{section.Title} 1", Order = 1, AssignedTo = "Innehaver", IsInternal = false }]
        }).ToList()
    };

    [Theory]
    [InlineData(null, 1)]
    [InlineData(ApprovalTypeId.FiveYearApproval, 1)]
    [InlineData(ApprovalTypeId.Enk, 0)]
    public async Task GetTemplatesAsync_ListsTheSeededFiveYearTemplateByApprovalType(ApprovalTypeId? approvalTypeId, int expected)
    {
        await using var dbContext = TestCertContextFactory.CreateSqlite();
        var query = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IRevisionChecklistTemplateQuery>();

        var templates = await query.GetTemplatesAsync(approvalTypeId, CancellationToken);

        templates.Count.ShouldBe(expected);
        // ShouldAllBe passes on an empty list, so the Enk case checks only the count.
        templates.ShouldAllBe(template => template.Name == "Standard 5-års revisjon" && template.Sections.Count == 11);
    }

    [Fact]
    public async Task GetTemplateAsync_ReadsSectionsAndTasksInOrderWithTheHoldersTasksShared()
    {
        await using var dbContext = TestCertContextFactory.CreateSqlite();
        var query = TestServiceProviderFactory.Create(dbContext).GetRequiredService<IRevisionChecklistTemplateQuery>();

        // Id 1 is the seeded five-year template; id 2 does not exist and must read as null.
        var template = await query.GetTemplateAsync(1, CancellationToken);

        template!.ApprovalTypeId.ShouldBe(ApprovalTypeId.FiveYearApproval);
        template.Sections.Select(section => section.SectionNumber).ShouldBe(Enumerable.Range(1, 11));
        template.Sections.ShouldAllBe(section => section.IsLocked);
        template.Sections[0].Tasks.Select(task => task.Order).ShouldBe([1, 2, 3, 4, 5, 6]);
        // Internal tasks stay hidden from the holder: the shared ones are exactly the holder's own.
        var tasks = template.Sections.SelectMany(section => section.Tasks).ToList();
        // Exactly two tasks across all eleven sections are shared with the holder.
        tasks.Where(task => !task.IsInternal).Select(task => task.Description).ShouldBe(["Skjema for 5-års revisjon", "Sende inn egendeklarering miljø"]);
        tasks.Where(task => task.AssignedTo == "Innehaver").ShouldAllBe(task => !task.IsInternal);
        (await query.GetTemplateAsync(2, CancellationToken)).ShouldBeNull();
    }

    // Sections that repeat a number are dropped (the first wins); the rest are numbered 1..n in the order sent.
    [Fact]
    public async Task CreateAndUpdateTemplateAsync_DedupeAndRenumberSections()
    {
        await using var dbContext = TestCertContextFactory.CreateSqlite();
        var services = TestServiceProviderFactory.Create(dbContext);
        var repository = services.GetRequiredService<IRevisionChecklistTemplateRepository>();
        var query = services.GetRequiredService<IRevisionChecklistTemplateQuery>();

        // Trace: (4,A), (4,B), (9,C) becomes (1,A), (2,C). B repeats 4 and is dropped, and the
        // original numbers 4 and 9 are discarded.
        var created = await repository.CreateTemplateAsync(Template("Fornyelse", ApprovalTypeId.Renewal, (4, "A"), (4, "B"), (9, "C")), CancellationToken);
        var read = await query.GetTemplateAsync(created.Id, CancellationToken);
        // Trace: (7,X), (2,Y), (7,Z) becomes (1,X), (2,Y). Z is dropped, and X stays first even
        // though 7 is greater than 2, because renumbering follows the order sent. The update also
        // replaces the name and the approval type.
        var updated = await repository.UpdateTemplateAsync(created.Id, Template("Fornyelse 2", ApprovalTypeId.Enk, (7, "X"), (2, "Y"), (7, "Z")), CancellationToken);
        var reread = await query.GetTemplateAsync(created.Id, CancellationToken);

        created.Sections.Select(section => (section.SectionNumber, section.Title)).ShouldBe([(1, "A"), (2, "C")]);
        read!.Sections.Select(section => (section.SectionNumber, section.Title)).ShouldBe([(1, "A"), (2, "C")]);
        // "A 1" comes first although it was sent second; reads order tasks by Order.
        read.Sections[0].Tasks.Select(task => task.Description).ShouldBe(["A 1", "A 2"]);
        updated!.Name.ShouldBe("Fornyelse 2");
        reread!.ApprovalTypeId.ShouldBe(ApprovalTypeId.Enk);
        reread.Sections.Select(section => (section.SectionNumber, section.Title)).ShouldBe([(1, "X"), (2, "Y")]);
        reread.Sections[0].Tasks.Single(task => task.Order == 1).ShouldSatisfyAllConditions(
            task => task.AssignedTo.ShouldBe("Innehaver"),
            task => task.IsInternal.ShouldBeFalse());
        (await repository.UpdateTemplateAsync(99, Template("Ingen", ApprovalTypeId.Enk), CancellationToken)).ShouldBeNull();
    }

    // The five-year template is one named "5-års": of the approval's own type first, then a renewal one, then the oldest.
    [Theory]
    [InlineData(ApprovalTypeId.FiveYearApproval, "Standard 5-års revisjon")]
    [InlineData(ApprovalTypeId.Renewal, "5-års fornyelse")]
    [InlineData(ApprovalTypeId.Enk, "5-års fornyelse")]
    [InlineData(ApprovalTypeId.Nd, "5-års Nd")]
    public async Task GetFiveYearTemplateAsync_PrefersTheApprovalsTypeThenRenewal(ApprovalTypeId approvalTypeId, string expected)
    {
        await using var dbContext = TestCertContextFactory.CreateSqlite();
        var services = TestServiceProviderFactory.Create(dbContext);
        var repository = services.GetRequiredService<IRevisionChecklistTemplateRepository>();
        // "Revisjon Nd" lacks "5-års". Enk therefore has no matching template of its own and falls
        // back to "5-års fornyelse", while FiveYearApproval still finds the seeded template.
        await repository.CreateTemplateAsync(Template("Revisjon Nd", ApprovalTypeId.Enk), CancellationToken);
        await repository.CreateTemplateAsync(Template("5-års fornyelse", ApprovalTypeId.Renewal), CancellationToken);
        await repository.CreateTemplateAsync(Template("5-års Nd", ApprovalTypeId.Nd), CancellationToken);

        var template = await services.GetRequiredService<IRevisionPortfolioChecklistQuery>().GetFiveYearTemplateAsync(approvalTypeId, CancellationToken);

        template!.Name.ShouldBe(expected);
    }
}
