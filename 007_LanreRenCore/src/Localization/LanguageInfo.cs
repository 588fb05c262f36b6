namespace LanreRen.Core.Localization;

/// <summary>
/// Describes an available UI and content language.
/// </summary>
public sealed record LanguageInfo(
    string Code,
    string Dictionary,
    string Name,
    string NativeName,
    string Direction);
