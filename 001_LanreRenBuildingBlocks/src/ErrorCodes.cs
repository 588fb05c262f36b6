namespace LanreRen.BuildingBlocks;

/// <summary>The failure codes that <see cref="Result.Fail(string, string)"/> callers share.</summary>
public static class ErrorCodes
{
    public const string Validation = "VALIDATION";
    public const string Conflict = "CONFLICT";
}
