namespace LanreRen.Core.Pos;

/// <summary>Modifier pick for cart UI.</summary>
public sealed record PosModifierPick(
    Guid GroupId,
    string GroupName,
    Guid OptionId,
    string OptionName,
    decimal PriceDelta);
