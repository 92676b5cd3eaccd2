namespace BririNia.Domain.Utility;

public enum ApplicationWorkflowInitializationOrigin
{
    New,
    LegacyMigration
}
