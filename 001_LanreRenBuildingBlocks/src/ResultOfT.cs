namespace LanreRen.BuildingBlocks;

/// <summary>Outcome of an operation that yields a value on success.</summary>
public sealed class Result<T> : Result
{
    private readonly T _value;

    private Result(T value, Error? error) : base(error) => _value = value;

    /// <summary>The value of a successful result; reading it from a failure throws.</summary>
    public T Value => IsSuccess ? _value : throw new InvalidOperationException($"A failed result has no value ({Error!.Value.Code}: {Error.Value.Message}).");

    public static Result<T> Ok(T value) => new(value, null);

    public static new Result<T> Fail(string code, string message) => new(default!, new Error(code, message));
}
