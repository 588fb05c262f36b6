/*
 * Describes one business activity: its names, category, capability pack, parent and kind, the
 * menus, screens and home items it enables, and its feature set.
 */
namespace LanreRen.Core.Activity;

public sealed record ActivityProfile(
    string Code,
    string NameAr,
    string NameEn,
    string Category,
    IReadOnlyList<string> Capabilities,
    IReadOnlyList<string> Menus,
    IReadOnlyList<string> HomeMasterItems,
    IReadOnlyList<string> Screens,
    string Kind,
    string Parent,
    string CapabilityPack,
    bool LivePack,
    ActivityFeatureSet Features);
