namespace LanreRen.BuildingBlocks;

/// <summary>The machine's clock, registered by the host.</summary>
public sealed class SystemClock : IClock
{
    public DateTimeOffset UtcNow => DateTimeOffset.UtcNow;
}
