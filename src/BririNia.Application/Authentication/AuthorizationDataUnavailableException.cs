namespace BririNia.Application.Authentication;

// The authorization data could not be read for a passing reason (network, database failover); the caller may retry.
public sealed class AuthorizationDataUnavailableException(string message, Exception innerException)
    : Exception(message, innerException);
