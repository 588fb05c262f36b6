/*
 * Validates a JournalDraft and turns it into a posted JournalEntry with fresh identifiers and the
 * clock's UTC time. Checks run in a fixed order, and the first failure is returned as a coded
 * Result.
 */
using LanreRen.BuildingBlocks;

namespace LanreRen.Accounting;

public sealed class JournalLine { public Guid Id { get; set; } public Guid JournalEntryId { get; set; } public Guid? AccountId { get; set; } public string AccountCode { get; set; } = string.Empty; public decimal Debit { get; set; } public decimal Credit { get; set; } public string? CostCenter { get; set; } public string? Project { get; set; } }
/// <summary>
/// Post always sets Status to "Posted" and never fills AccountId on the lines.
/// </summary>
public sealed class JournalEntry { public Guid Id { get; set; } public Guid TenantId { get; set; } public Guid CompanyId { get; set; } public Guid? BranchId { get; set; } public string Number { get; set; } = string.Empty; public string Memo { get; set; } = string.Empty; public string Status { get; set; } = "Posted"; public DateTimeOffset PostedAt { get; set; } public Guid PostedBy { get; set; } public List<JournalLine> Lines { get; set; } = new(); }
public sealed class JournalDraft { public required string Memo { get; init; } public required IReadOnlyList<JournalLineDraft> Lines { get; init; } }
public sealed class JournalLineDraft { public required string AccountCode { get; init; } public decimal Debit { get; init; } public decimal Credit { get; init; } public string? CostCenter { get; init; } }
public sealed class JournalPostingService
{
    public Result<JournalEntry> Post(Guid tenantId, Guid companyId, Guid userId, string number, JournalDraft draft, IClock clock, Guid? branchId = null)
    {
        if (string.IsNullOrWhiteSpace(draft.Memo)) return Result.Fail<JournalEntry>("VALIDATION", "Memo is required.");
        // The minimum of two lines is checked before the amounts, so a single balanced line cannot
        // pass.
        if (draft.Lines.Count < 2) return Result.Fail<JournalEntry>("INTEGRITY", "A journal requires at least two lines.");
        if (draft.Lines.Any(l => string.IsNullOrWhiteSpace(l.AccountCode))) return Result.Fail<JournalEntry>("VALIDATION", "Account code is required.");
        if (draft.Lines.Any(l => l.Debit < 0 || l.Credit < 0)) return Result.Fail<JournalEntry>("INTEGRITY", "Amounts cannot be negative.");
        // A line with zero on both sides passes these checks.
        if (draft.Lines.Any(l => l.Debit > 0 && l.Credit > 0)) return Result.Fail<JournalEntry>("INTEGRITY", "A line cannot have both debit and credit.");
        var debit = draft.Lines.Sum(l => l.Debit); var credit = draft.Lines.Sum(l => l.Credit);
        if (debit != credit) return Result.Fail<JournalEntry>("INTEGRITY", "SUM(Debit) must equal SUM(Credit).");
        // This catches drafts whose lines are all zero, such as two 0/0 lines. Such a draft
        // balances but carries no amount.
        if (debit <= 0) return Result.Fail<JournalEntry>("INTEGRITY", "Journal amount must be greater than zero.");
        var id = Guid.NewGuid();
        // Every line gets its own new Id and shares the entry Id as JournalEntryId. CostCenter is
        // copied from the draft, and Project is left null.
        return Result.Ok(new JournalEntry { Id = id, TenantId = tenantId, CompanyId = companyId, BranchId = branchId, Number = number, Memo = draft.Memo, Status = "Posted", PostedAt = clock.UtcNow, PostedBy = userId, Lines = draft.Lines.Select(l => new JournalLine { Id = Guid.NewGuid(), JournalEntryId = id, AccountCode = l.AccountCode, Debit = l.Debit, Credit = l.Credit, CostCenter = l.CostCenter }).ToList() });
    }
}
