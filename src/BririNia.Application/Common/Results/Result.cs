/*
 * Models a closed success-or-failure outcome. The private constructor lets only the nested
 * Succeeded and Failed records derive from it, and the static Result helpers build both cases with
 * the type argument inferred.
 */
namespace BririNia.Application.Common.Results;

public abstract record Result<T>
{
    private Result()
    {
    }

    // The value of a success (default for a failure: check for Failed first).
    public T Value => this is Succeeded succeeded ? succeeded.Value : default!;

    public sealed record Succeeded(T Value) : Result<T>
    {
        /// <summary>
        /// Hides the base Value, so a caller that matched Succeeded reads the value directly.
        /// </summary>
        public new T Value { get; } = Value;
    }

    public sealed record Failed(ResultFailure Failure) : Result<T>;
}

public static class Result
{
    /// <summary>
    /// Result.Success(5) yields a Result&lt;int&gt;.Succeeded whose Value is 5.
    /// </summary>
    public static Result<T> Success<T>(T value) => new Result<T>.Succeeded(value);

    public static Result<T> NotFound<T>(string detail) => new Result<T>.Failed(ResultFailure.NotFound(detail));

    public static Result<T> ServiceUnavailable<T>(string detail) => new Result<T>.Failed(ResultFailure.ServiceUnavailable(detail));
}
