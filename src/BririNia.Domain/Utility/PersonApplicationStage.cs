/*
 * An enum declared with no named members, so its default value zero has no name.
 */
namespace BririNia.Domain.Utility;

public enum PersonApplicationStage
{
}
