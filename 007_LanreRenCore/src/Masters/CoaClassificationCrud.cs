/*
 * Defines the three-level chart hierarchy (class, group, subgroup), a catalog of default classes,
 * and rules that normalize and check these rows. The Normalize methods trim and default fields in
 * place, then report whether Code and NameAr are present. Groups can nest: ValidateGroupParent
 * checks a proposed parent against the full set of groups, and ApplyGroupHierarchy then derives
 * ParentGroupId, Level and Path from that parent. AlignAccountHierarchyIds checks that the class,
 * group and subgroup ids chosen for an account agree with one another.
 */
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Masters;

public sealed record CoaSegmentValue(string SegmentCode, string Value);

/// <summary>
/// Account class of the chart hierarchy.
/// </summary>
public sealed class AccountClass
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string Code { get; set; } = string.Empty;
    public string NameAr { get; set; } = string.Empty;
    public string NameEn { get; set; } = string.Empty;
    /// <summary>
    /// NormalBalance stays empty until NormalizeClass derives it from AccountType.
    /// </summary>
    public string AccountType { get; set; } = "Asset";
    public string NormalBalance { get; set; } = string.Empty;
    public int Level { get; set; }
    public int SortOrder { get; set; }
    public string Status { get; set; } = "Active";
    public string? Description { get; set; }
    public Guid? SourceChartHeaderId { get; set; }
}

/// <summary>
/// Account group within an account class.
/// </summary>
public sealed class AccountGroup
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public Guid AccountClassId { get; set; }
    /// <summary>
    /// Null marks a top-level group. Otherwise ApplyGroupHierarchy sets it together with Level and
    /// Path.
    /// </summary>
    public Guid? ParentGroupId { get; set; }
    public string Code { get; set; } = string.Empty;
    public string NameAr { get; set; } = string.Empty;
    public string NameEn { get; set; } = string.Empty;
    public int Level { get; set; }
    public int SortOrder { get; set; }
    public string Status { get; set; } = "Active";
    public string? Description { get; set; }
    public Guid? SourceChartSubHeaderId { get; set; }
    /// <summary>
    /// Slash-separated chain of group ids in "N" format, from the root down to this group, for
    /// example "/{rootId}/{thisId}".
    /// </summary>
    public string Path { get; set; } = string.Empty;
}

/// <summary>
/// Account subgroup within an account group.
/// </summary>
public sealed class AccountSubGroup
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public Guid AccountClassId { get; set; }
    public Guid AccountGroupId { get; set; }
    public string Code { get; set; } = string.Empty;
    public string NameAr { get; set; } = string.Empty;
    public string NameEn { get; set; } = string.Empty;
    public int Level { get; set; }
    public int SortOrder { get; set; }
    public string Status { get; set; } = "Active";
    public bool PostingAllowed { get; set; }
    public string? Description { get; set; }
}

/// <summary>
/// Ten default classes. REV and OIN use the "Income" type, TAX is typed "Liability" and STA is
/// typed "Asset".
/// </summary>
public static class CoaAccountClassCatalog
{
    /// <summary>
    /// Default account classes with their Arabic and English names and account type.
    /// </summary>
    public static readonly IReadOnlyList<(string Code, string NameAr, string NameEn, string AccountType)> Defaults =
    [
        ("AST", "الأصول", "Assets", "Asset"),
        ("LIA", "الالتزامات", "Liabilities", "Liability"),
        ("EQT", "حقوق الملكية", "Equity", "Equity"),
        ("REV", "الإيرادات", "Revenue", "Income"),
        ("COS", "تكلفة المبيعات", "Cost of Sales", "Expense"),
        ("EXP", "المصروفات", "Expenses", "Expense"),
        ("OIN", "إيرادات أخرى", "Other Income", "Income"),
        ("OEX", "مصروفات أخرى", "Other Expenses", "Expense"),
        ("TAX", "ضريبة", "Tax", "Liability"),
        ("STA", "إحصائي / مذكرة", "Statistical / Memo", "Asset")
    ];
}

public static class CoaHierarchyRules
{
    /// <summary>
    /// Mutates the row even when validation fails, so callers see trimmed values either way. Code
    /// and NameAr must not be null because Trim is called on them directly. Status becomes
    /// "Inactive" only for a case-insensitive match of "Inactive". "inactive" becomes "Inactive",
    /// while "Disabled" or null becomes "Active".
    /// </summary>
    public static Result NormalizeClass(AccountClass row)
    {
        row.Code = row.Code.Trim();
        row.NameAr = row.NameAr.Trim();
        row.NameEn = string.IsNullOrWhiteSpace(row.NameEn) ? row.NameAr : row.NameEn.Trim();
        row.AccountType = string.IsNullOrWhiteSpace(row.AccountType) ? "Asset" : row.AccountType.Trim();
        row.Status = string.Equals(row.Status, "Inactive", StringComparison.OrdinalIgnoreCase) ? "Inactive" : "Active";
        // Runs after AccountType has been defaulted, so a blank type yields the normal balance for
        // "Asset". An explicit NormalBalance is kept as it is.
        if (string.IsNullOrWhiteSpace(row.NormalBalance)) row.NormalBalance = ChartOfAccounts.NormalBalanceFor(row.AccountType);
        return !string.IsNullOrWhiteSpace(row.Code) && !string.IsNullOrWhiteSpace(row.NameAr)
            ? Result.Ok()
            : Result.Fail("VALIDATION", "رمز وتسمية فئة الحساب مطلوبان.");
    }

    /// <summary>
    /// Same normalization as for a class, but there is no AccountType or NormalBalance to default.
    /// </summary>
    public static Result NormalizeGroup(AccountGroup row)
    {
        row.Code = row.Code.Trim();
        row.NameAr = row.NameAr.Trim();
        row.NameEn = string.IsNullOrWhiteSpace(row.NameEn) ? row.NameAr : row.NameEn.Trim();
        row.Status = string.Equals(row.Status, "Inactive", StringComparison.OrdinalIgnoreCase) ? "Inactive" : "Active";
        return !string.IsNullOrWhiteSpace(row.Code) && !string.IsNullOrWhiteSpace(row.NameAr)
            ? Result.Ok()
            : Result.Fail("VALIDATION", "رمز وتسمية مجموعة الحساب مطلوبان.");
    }

    /// <summary>
    /// Same normalization as for a group. PostingAllowed and the parent ids are left untouched.
    /// </summary>
    public static Result NormalizeSubGroup(AccountSubGroup row)
    {
        row.Code = row.Code.Trim();
        row.NameAr = row.NameAr.Trim();
        row.NameEn = string.IsNullOrWhiteSpace(row.NameEn) ? row.NameAr : row.NameEn.Trim();
        row.Status = string.Equals(row.Status, "Inactive", StringComparison.OrdinalIgnoreCase) ? "Inactive" : "Active";
        return !string.IsNullOrWhiteSpace(row.Code) && !string.IsNullOrWhiteSpace(row.NameAr)
            ? Result.Ok()
            : Result.Fail("VALIDATION", "رمز وتسمية المجموعة الفرعية مطلوبان.");
    }

    /// <summary>
    /// Row.Id must already be assigned, because it becomes part of Path. Example: a parent with
    /// Level 1 and Path "/p" gives Level 2 and Path "/p/{row.Id:N}". With no parent the row gets
    /// Level 0 and Path "/{row.Id:N}".
    /// </summary>
    public static void ApplyGroupHierarchy(AccountGroup row, AccountGroup? parent)
    {
        row.ParentGroupId = parent?.Id;
        row.Level = parent is null ? 0 : parent.Level + 1;
        row.Path = parent is null ? $"/{row.Id:N}" : $"{parent.Path}/{row.Id:N}";
    }

    /// <summary>
    /// A null parent always passes, meaning the row is top-level. The parent must belong to the
    /// same account class as the row.
    /// </summary>
    public static Result ValidateGroupParent(AccountGroup row, AccountGroup? parent, IReadOnlyCollection<AccountGroup> all)
    {
        if (parent is null) return Result.Ok();
        if (parent.AccountClassId != row.AccountClassId) return Result.Fail("VALIDATION", "المجموعة الأب يجب أن تكون ضمن نفس فئة الحساب.");
        // Rejects self-parenting and cycles. Example: A is B's parent and a move makes B the
        // parent of A. Walking up from B reaches A, so the move fails.
        if (parent.Id == row.Id || IsGroupAncestor(all, parent, row.Id)) return Result.Fail("VALIDATION", "تسلسل مجموعات دائري غير مسموح.");
        return Result.Ok();
    }

    /// <summary>
    /// Checks from the most specific id given. When a subgroup id is present, the group and class
    /// ids are compared only with the subgroup's own fields, and groupRow and classRow are never
    /// read. With only a group id, classRow is not read. With no ids at all the check passes.
    /// </summary>
    public static Result AlignAccountHierarchyIds(
        Guid? classId,
        Guid? groupId,
        Guid? subGroupId,
        AccountClass? classRow,
        AccountGroup? groupRow,
        AccountSubGroup? subRow)
    {
        if (subGroupId is not null)
        {
            if (subRow is null) return Result.Fail("NOT_FOUND", "المجموعة الفرعية غير موجودة.");
            if (groupId is not null && groupId.Value != subRow.AccountGroupId) return Result.Fail("VALIDATION", "المجموعة الفرعية لا تتبع مجموعة الحساب المحددة.");
            if (classId is not null && classId.Value != subRow.AccountClassId) return Result.Fail("VALIDATION", "المجموعة الفرعية لا تتبع فئة الحساب المحددة.");
            return Result.Ok();
        }

        if (groupId is not null)
        {
            if (groupRow is null) return Result.Fail("NOT_FOUND", "مجموعة الحساب غير موجودة.");
            if (classId is not null && classId.Value != groupRow.AccountClassId) return Result.Fail("VALIDATION", "مجموعة الحساب لا تتبع فئة الحساب المحددة.");
            return Result.Ok();
        }

        if (classId is not null && classRow is null) return Result.Fail("NOT_FOUND", "فئة الحساب غير موجودة.");
        return Result.Ok();
    }

    /// <summary>
    /// Walks parent links upward from node, searching the whole set linearly at each step. It stops
    /// with false at a root, at a parent missing from the set, or after 64 links have been
    /// examined. That limit ends the walk even if the stored links already loop.
    /// </summary>
    private static bool IsGroupAncestor(IReadOnlyCollection<AccountGroup> all, AccountGroup node, Guid descendantId)
    {
        AccountGroup? cur = node;
        var steps = 0;
        while (cur?.ParentGroupId is { } parentId)
        {
            if (steps++ >= 64) break;
            if (parentId == descendantId) return true;
            cur = all.FirstOrDefault(g => g.Id == parentId);
        }
        return false;
    }
}
