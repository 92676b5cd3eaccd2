namespace BririNia.Application.Common.Results;

public sealed record ResultFailure(ResultFailureKind Kind, string Detail)
{
    public static ResultFailure NotFound(string detail) => new(ResultFailureKind.NotFound, detail);

    public static ResultFailure ServiceUnavailable(string detail) => new(ResultFailureKind.ServiceUnavailable, detail);
}

public enum ResultFailureKind
{
    NotFound,
    ServiceUnavailable
}
