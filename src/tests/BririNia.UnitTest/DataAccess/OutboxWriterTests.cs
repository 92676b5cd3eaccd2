/*
 * Checks that IOutboxWriter only stages a message until SaveStagedAsync writes it. A fixed
 * TimeProvider registered in the service collection makes CreatedAt predictable, and the writer is
 * resolved from a service scope built over the test context.
 */
using BririNia.Application.Common.Outbox;
using BririNia.UnitTest.TestSupport;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Shouldly;

namespace BririNia.UnitTest.DataAccess;

public class OutboxWriterTests
{
    private sealed class FixedTimeProvider(DateTimeOffset now) : TimeProvider
    {
        public override DateTimeOffset GetUtcNow() => now;
    }

    [Fact]
    public async Task EnqueueTemplateEmail_StagesAnOutboxMessageThatSaveStagedAsyncSaves()
    {
        var cancellationToken = TestContext.Current.CancellationToken;
        var stagedAt = new DateTimeOffset(2026, 12, 10, 8, 30, 0, TimeSpan.Zero);
        await using var dbContext = TestCertContextFactory.Create();
        var services = new ServiceCollection().AddSingleton<TimeProvider>(new FixedTimeProvider(stagedAt));
        await using var provider = TestServiceProviderFactory.Build(dbContext, services);
        var writer = provider.CreateScope().ServiceProvider.GetRequiredService<IOutboxWriter>();

        // A count of zero right after enqueueing shows that staging alone writes nothing.
        writer.EnqueueTemplateEmail(new OutboxTemplateEmailPayload());
        (await dbContext.OutboxMessages.AsNoTracking().CountAsync(cancellationToken)).ShouldBe(0);
        await writer.SaveStagedAsync(cancellationToken);

        var message = await dbContext.OutboxMessages.AsNoTracking().SingleAsync(cancellationToken);
        message.Type.ShouldBe("template-email");
        // An empty payload is stored as "{}", and CreatedAt is the fixed clock's instant as UTC.
        message.Payload.ShouldBe("{}");
        message.CreatedAt.ShouldBe(stagedAt.UtcDateTime);
        message.ProcessedAt.ShouldBeNull();
    }
}
