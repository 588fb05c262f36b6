/*
 * Compares template accounts with the accounts that already exist, then either reports a status
 * for each template or creates the missing ones as active posting accounts. Both methods match
 * templates on the natural code of existing accounts, ignoring case. New codes are qualified with
 * the company and branch codes. Preview only reads its inputs, while BuildMissing returns new
 * Account objects and does not save them.
 */
namespace LanreRen.Core.Masters;

/// <summary>
/// Builds chart-of-accounts templates: previews template accounts against existing
/// ones, and generates the accounts that are missing, under the correct parent.
/// </summary>
public static class CoaTemplateGenerator
{
    public const string StatusValid = "VALID";
    public const string StatusDuplicate = "DUPLICATE";
    public const string StatusMissingParent = "MISSING_PARENT";
    public const string StatusInvalid = "INVALID";

    public static IReadOnlyList<CoaTemplatePreviewRow> Preview(
        IReadOnlyList<CoaTemplateAccount> templates,
        IReadOnlyCollection<Account> existingHeaders,
        IReadOnlyCollection<Account> existingAll,
        string companyCode,
        string branchCode)
    {
        var existingNatural = existingAll.Select(AccountNumbering.NaturalCode).ToHashSet(StringComparer.OrdinalIgnoreCase);
        // Several headers may share a natural code, so grouping keeps the first one for each code
        // and ToDictionary never sees a duplicate key.
        var headerByNatural = existingHeaders.GroupBy(AccountNumbering.NaturalCode, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

        var rows = new List<CoaTemplatePreviewRow>();
        foreach (var t in templates)
        {
            var fullCode = CoaDisplayNumber.ForCode(AccountNumbering.Qualify(companyCode, branchCode, t.Code), t.Code);
            string status;
            string? reason = null;

            // The checks run in this order, so a template that already exists is reported as
            // DUPLICATE even when its parent or its name is also missing.
            if (existingNatural.Contains(t.Code)) { status = StatusDuplicate; reason = "الحساب موجود مسبقاً."; }
            else if (!headerByNatural.ContainsKey(t.ParentSubHeaderCode ?? string.Empty)) { status = StatusMissingParent; reason = $"المجموعة الفرعية {t.ParentSubHeaderCode} غير موجودة."; }
            else if (string.IsNullOrWhiteSpace(t.Code) || string.IsNullOrWhiteSpace(t.NameAr)) { status = StatusInvalid; reason = "بيانات القالب غير مكتملة."; }
            else { status = StatusValid; }

            rows.Add(new CoaTemplatePreviewRow(t.Code, fullCode, t.NameAr, t.Type, t.ParentSubHeaderCode, status, reason));
        }
        return rows;
    }

    /// <summary>
    /// Creates Account rows for every template account that does not exist yet, parented to
    /// the matching sub-header. The caller persists them.
    /// </summary>
    public static IReadOnlyList<Account> BuildMissing(
        IReadOnlyList<CoaTemplateAccount> templates,
        IReadOnlyCollection<Account> headers,
        IReadOnlyCollection<Account> existingAll,
        Guid tenantId, Guid companyId, Guid branchId,
        string companyCode, string branchCode)
    {
        var existingNatural = existingAll.Select(AccountNumbering.NaturalCode).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var created = new List<Account>();

        foreach (var t in templates)
        {
            // BuildMissing uses the same duplicate and completeness rules as Preview, but a
            // skipped template produces nothing instead of a status row.
            if (existingNatural.Contains(t.Code)) continue;
            if (string.IsNullOrWhiteSpace(t.Code) || string.IsNullOrWhiteSpace(t.NameAr)) continue;

            // Prefer the matching sub-header; fall back to the first header of the same type.
            var parent = headers.FirstOrDefault(h => string.Equals(AccountNumbering.NaturalCode(h), t.ParentSubHeaderCode, StringComparison.OrdinalIgnoreCase))
                ?? headers.FirstOrDefault(h => string.Equals(h.Type, t.Type, StringComparison.OrdinalIgnoreCase) && h.Level <= 1);
            // Preview reports MISSING_PARENT when the sub-header is absent, but here the account
            // is still built under a level 0 or 1 header of the same type; the template is skipped
            // only when neither header exists.
            if (parent is null) continue;

            // The trimmed code is the one stored, qualified and recorded as existing.
            var naturalCode = t.Code.Trim();
            // SortOrder is the code's numeric value when it parses, so "4101" gives 4101, and any
            // other code gives 0.
            var account = new Account
            {
                Id = Guid.NewGuid(),
                TenantId = tenantId, CompanyId = companyId, BranchId = branchId,
                ParentId = parent.Id,
                LocalCode = naturalCode,
                Code = AccountNumbering.Qualify(companyCode, branchCode, naturalCode),
                Name = t.NameAr, LocalName = t.NameAr,
                Type = t.Type, Kind = "Posting", Status = "Active",
                NormalBalance = ChartOfAccounts.NormalBalanceFor(t.Type),
                SortOrder = int.TryParse(naturalCode, out var n) ? n : 0
            };
            ChartOfAccounts.ApplyHierarchy(account, parent);
            created.Add(account);
            // Recording the new code makes a repeat of the same code later in the list count as a
            // duplicate, so one call never creates two accounts for it.
            existingNatural.Add(naturalCode);
        }
        return created;
    }
}
