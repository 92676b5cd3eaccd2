/*
 * Describes why an operation failed, as a kind and a detail text, with one factory for each kind.
 */
namespace BririNia.Application.Common.Results;

public sealed record ResultFailure(ResultFailureKind Kind, string Detail)
{
    public static ResultFailure NotFound(string detail) => new(ResultFailureKind.NotFound, detail);

    public static ResultFailure ServiceUnavailable(string detail) => new(ResultFailureKind.ServiceUnavailable, detail);

    public static ResultFailure ValidationFailed(string detail) => new(ResultFailureKind.ValidationFailed, detail);

    public static ResultFailure Conflict(string detail) => new(ResultFailureKind.Conflict, detail);
}

/// <summary>
/// All four kinds have a factory on ResultFailure, but the Result helpers build failures only for
/// NotFound and ServiceUnavailable.
/// </summary>
public enum ResultFailureKind
{
    NotFound,
    ServiceUnavailable,
    ValidationFailed,
    Conflict
}
