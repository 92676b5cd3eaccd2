/*
 * Renewal intents; Renewal, with value zero, is the only member.
 */
namespace BririNia.Domain.Utility;

public enum RenewalIntent
{
    Renewal
}
