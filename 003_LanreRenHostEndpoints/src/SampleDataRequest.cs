namespace LanreRen.Host.Endpoints;

/// <summary>
/// Force replaces sample data the company already holds.
/// </summary>
public sealed record SampleDataRequest(bool? Force);
