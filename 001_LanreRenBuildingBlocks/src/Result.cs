namespace LanreRen.BuildingBlocks;

/// <summary>Outcome of an operation: success, or a failure that carries its <see cref="BuildingBlocks.Error"/>.</summary>
public class Result
{
    protected Result(Error? error) => Error = error;

    public bool IsSuccess => Error is null;

    public Error? Error { get; }

    public static Result Ok() => new(null);

    public static Result Fail(string code, string message) => new(new Error(code, message));

    public static Result<T> Ok<T>(T value) => Result<T>.Ok(value);

    public static Result<T> Fail<T>(string code, string message) => Result<T>.Fail(code, message);
}
