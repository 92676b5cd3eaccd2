/*
 * Checks the SQL Server migrations without a database. A design-time CertContext aimed at an
 * unreachable server is enough to list migrations and script them. The tests require that every
 * Migration subclass is listed in id order and that selected statements in the full script appear
 * exactly once and in order. A Down script must restore a foreign key under the same name.
 */
using BririNia.Persistence.Model;
using BririNia.Persistence.Utility;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Shouldly;

namespace BririNia.UnitTest.Migrations;

public class MigrationsTests
{
    // The design-time start configures SQL Server; neither listing nor scripting opens the connection.
    private static CertContext CreateDesignTimeContext() =>
        new CertContextFactory().CreateDbContext(
            ["--connection-string", "Server=unreachable.invalid;Database=BririNia;Connect Timeout=1"]);

    [Fact]
    public void GetMigrations_FindsEveryMigrationClass_InIdOrder()
    {
        using var dbContext = CreateDesignTimeContext();

        // Counted against the non-abstract Migration subclasses, so a migration class that EF Core
        // does not pick up makes the counts differ.
        var ids = dbContext.Database.GetMigrations().ToList();
        var migrationClasses = typeof(CertContext).Assembly.GetTypes()
            .Count(type => type.IsSubclassOf(typeof(Migration)) && !type.IsAbstract);

        ids.Count.ShouldBe(migrationClasses);
        // Ids start with a timestamp, so ordinal string order is time order.
        ids.ShouldBe(ids.Order(StringComparer.Ordinal).ToList());
        ids.First().ShouldBe("20260323144422_AddRevisionChecklistTaskEntry");
        ids.ShouldContain("20260819084035_AddRevisionChecklistTaskApprovalSignatures");
        ids.Last().ShouldBe("20260902080047_AddChecklistIsFromTemplate");
    }

    [Fact]
    public void GenerateScript_HoldsEachMigrationsStatementsOnce_InOrder()
    {
        using var dbContext = CreateDesignTimeContext();

        // With no arguments the script runs from an empty database to the last migration.
        var script = dbContext.GetService<IMigrator>().GenerateScript();

        string[] statements =
        [
            "CREATE TABLE [ProductApprovalValidToExtensions]",
            "[ExtensionComment] nvarchar(max) NULL,",
            "INSERT INTO [RevisionChecklistTemplateSections] ([Id], [ExternalDescription]",
            "UPDATE [RevisionChecklistTemplateTasks] SET [IsInternal] = CAST(1 AS bit)\nWHERE [Id] = 214;",
            "ALTER TABLE [RevisionChecklistSections] ADD [IsNotRelevant] bit NOT NULL",
            "UPDATE [EmailTemplateMappings] SET [Subject] = N'Personsertifikat {0} - Mangler fakturainfo'\nWHERE [Key] = N'PersonApprovalMissingInvoice';",
            "CREATE TABLE [RolePagePermissions]",
            "WHERE [Key] IN ('TechnicalApprovalReminder', 'TechnicalApprovalExpired')",
            "UPDATE [EmailTemplateMappings] SET [DisplayName] = N'Personsertifikat - Midtveisrapportering'",
            "ALTER TABLE [RevisionChecklistTasks] ADD [IsFromTemplate] bit NOT NULL",
        ];
        // The expected statements contain "\n", so the script's line endings are normalised first
        // to match on any platform.
        var normalized = script.ReplaceLineEndings("\n");
        var positions = statements.Select(statement => normalized.IndexOf(statement, StringComparison.Ordinal)).ToList();

        foreach (var statement in statements)
        {
            // Splitting on a statement gives exactly two parts only when that statement occurs
            // once.
            normalized.Split(statement).Length.ShouldBe(2, statement);
        }
        // The statements are listed in migration order, and their positions must rise in that
        // order too.
        positions.ShouldBe(positions.Order().ToList());
    }

    [Fact]
    public void GenerateScript_RollingBackMoveMessagesToSection_RestoresTheForeignKeyUnderTheNameThatItsUpDrops()
    {
        using var dbContext = CreateDesignTimeContext();

        // The from-migration is later than the to-migration, so this is a rollback script built
        // from the Down methods.
        var rollback = dbContext.GetService<IMigrator>().GenerateScript(
            "20260515120000_MoveMessagesToSection", "20260511112454_AddProductApprovalValidToExtensions");

        rollback.ShouldContain("ADD CONSTRAINT [FK_RevisionChecklistTaskEntries_RevisionChecklistTasks_RevisionChecklistTaskId]");
    }
}
