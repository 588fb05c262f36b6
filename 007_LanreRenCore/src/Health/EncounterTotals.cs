namespace LanreRen.Core.Health;

/// <summary>
/// Encounter header totals from HealthOps.ApplyEncounterTotals; Net is Gross - Discount + Vat.
/// </summary>
public sealed record EncounterTotals(
    decimal Gross,
    decimal Discount,
    decimal PayerShare,
    decimal PatientShare,
    decimal Vat,
    decimal Net);
