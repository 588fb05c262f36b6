namespace LanreRen.Core.Activity;

/// <summary>
/// One navigation entry: Id is the stable item key (pins, help topics), MenuId the owning menu,
/// ScreenId the screen it opens. Keywords is free search text; copies are made with <c>with</c>.
/// </summary>
public sealed record NavigationItem(
    string Id,
    string MenuId,
    string ScreenId,
    string LabelAr,
    string LabelEn,
    string Keywords);
