namespace LanreRen.BuildingBlocks;

/// <summary>The current time, injectable so rules and tests can fix it.</summary>
public interface IClock
{
    DateTimeOffset UtcNow { get; }
}
