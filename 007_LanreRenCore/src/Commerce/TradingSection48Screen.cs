namespace LanreRen.Core.Commerce;

/// <summary>One trading/wholesale evergreen section 48 screen.</summary>
public sealed record TradingSection48Screen(
    string Key,
    string LoopDateIso,
    string TitleEn);
