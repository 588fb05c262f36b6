namespace LanreRen.Core.Reporting;

/// <summary>
/// Explicit note line (parsed from legacy notes text). Always rendered separately from statement rows.
/// </summary>
public sealed record FinancialNoteLine(
    string NoteId,
    string Standard,
    string TitleEn,
    string TitleAr,
    string Body,
    DateTimeOffset AsOn);
