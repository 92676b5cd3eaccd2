/*
 * The origins of a workflow setup; the only member is fixed at one, so zero has no name.
 */
namespace BririNia.Domain.Utility;

public enum ApplicationWorkflowInitializationOrigin
{
    LegacyMigration = 1
}
