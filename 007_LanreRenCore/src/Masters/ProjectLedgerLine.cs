using LanreRen.Core.Commercial;

namespace LanreRen.Core.Masters;

/// <summary>سطر في دفتر المشروع.</summary>
public sealed record ProjectLedgerLine(
    DateTimeOffset PostedAt,
    string DocumentType,
    string DocumentTypeLabel,
    Guid DocumentId,
    string DocumentNumber,
    string AccountCode,
    string Memo,
    decimal Debit,
    decimal Credit,
    decimal RunningBalance,
    string? DrillKind,
    Guid DrillId);
