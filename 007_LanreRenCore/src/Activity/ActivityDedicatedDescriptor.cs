/*
 * Immutable record bundling an activity code, a prefix, ProcessAr and the activity's screen list.
 */
namespace LanreRen.Core.Activity;

public sealed record ActivityDedicatedDescriptor(
    string Code,
    string Prefix,
    string ProcessAr,
    IReadOnlyList<string> Screens);
