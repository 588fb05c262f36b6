namespace LanreRen.Core.Activity;

/// <summary>
/// Whether an operational DNA entry is an activity step or an event.
/// </summary>
public enum ActivityDnaKind
{
    Activity,
    Event,
}
