namespace LanreRen.BuildingBlocks;

/// <summary>Ogólny błąd operacji: kod i komunikat.</summary>
public readonly record struct Error(string Code, string Message);
