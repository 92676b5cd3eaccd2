namespace BririNia.Application.Common.Results;

public abstract record Result<T>
{
    private Result()
    {
    }

    public sealed record Succeeded(T Value) : Result<T>;

    public sealed record Failed(ResultFailure Failure) : Result<T>;
}

public static class Result
{
    public static Result<T> Success<T>(T value) => new Result<T>.Succeeded(value);

    public static Result<T> NotFound<T>(string detail) => new Result<T>.Failed(ResultFailure.NotFound(detail));

    public static Result<T> ServiceUnavailable<T>(string detail) => new Result<T>.Failed(ResultFailure.ServiceUnavailable(detail));
}
