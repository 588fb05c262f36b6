/*
 * Describes chart-of-accounts segment layouts and turns per-segment values into a combination
 * code. Three preset layouts are built by the private Segment factory and picked by
 * CoaSegmentProfiles.SegmentsFor. ValuesForAccount fills a case-insensitive code-to-value map for
 * an account, ValidateCombination checks that map against the Active segments, and
 * BuildCombinationCode pads the values and joins them in SortOrder. Only segments whose Status is
 * "Active" (case-insensitive) take part in these steps. SerializeValues and DeserializeValues
 * store the value maps as JSON and read them back.
 */
using System.Text.Json;
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Masters;

/// <summary>مولّد الحساب الموحّد (Enterprise COA) — الرمز الخام مفصول بعناصر مستقلة.</summary>
public static class CoaSegmentEngine
{
    /// <summary>
    /// Segment codes are the keys of the value maps, and lookups on them compare
    /// case-insensitively.
    /// </summary>
    public const string SegmentCompany = "company";
    public const string SegmentBranch = "branch";
    public const string SegmentActivity = "activity";
    public const string SegmentCostCenter = "cost_center";
    public const string SegmentDepartment = "department";
    public const string SegmentProject = "project";
    public const string SegmentEmployee = "employee";
    public const string SegmentCustomer = "customer";
    public const string SegmentSupplier = "supplier";
    public const string SegmentWarehouse = "warehouse";
    public const string SegmentNaturalAccount = "natural_account";
    public const string SegmentAccountType = "account_type";
    public const string SegmentAccountGroup = "account_group";
    public const string SegmentMainAccount = "main_account";
    public const string SegmentSubAccount = "sub_account";

    /// <summary>
    /// True when any Active segment has the main_account code; of the presets here only the Oracle
    /// flexfield layout has one, and ValuesForAccount uses this to decide whether the Oracle
    /// resolver runs.
    /// </summary>
    public static bool UsesOracleFlexfield(IReadOnlyList<CoaSegmentDefinition> segments)
        => segments.Any(s => string.Equals(s.Code, SegmentMainAccount, StringComparison.OrdinalIgnoreCase)
            && string.Equals(s.Status, "Active", StringComparison.OrdinalIgnoreCase));

    public static IReadOnlyList<CoaSegmentDefinition> DefaultEnterpriseSegments() =>
        EnterpriseSegmentsForPolicy(null);

    /// <summary>
    /// All seven segments are mandatory, so BuildCombinationCode returns empty unless every one has
    /// a value; widths 2,2,3,7,3,4,3 give codes like 01-02-003-1111001-001-0001-000.
    /// </summary>
    public static IReadOnlyList<CoaSegmentDefinition> DefaultErpSevenSegments() => new[]
    {
        Segment(SegmentCompany, "الشركة", "Company", 1, 2, true, "master:company"),
        Segment(SegmentBranch, "الفرع", "Branch", 2, 2, true, "master:branch"),
        Segment(SegmentActivity, "النشاط", "Activity", 3, 3, true, "master:activity", allowChangeAfterPosting: true),
        Segment(SegmentNaturalAccount, "الحساب الطبيعي", "Natural Account", 4, 7, true, "master:account", allowChangeAfterPosting: false),
        Segment(SegmentCostCenter, "مركز التكلفة", "Cost Center", 5, 3, true, "master:cost_center", allowChangeAfterPosting: true),
        Segment(SegmentProject, "المشروع", "Project", 6, 4, true, "master:project", allowChangeAfterPosting: true),
        Segment(SegmentSubAccount, "التحليل الفرعي", "Sub Account", 7, 3, true, "master:sub_account", allowChangeAfterPosting: false),
    };

    public static IReadOnlyList<CoaSegmentDefinition> EnterpriseSegmentsForPolicy(CoaNumberingPolicy? policy)
    {
        // The natural account width is CoaNumberingEngine.NaturalPostingDigitLength only when the
        // policy enforces natural 8-digit codes; a null policy or a false flag gives 6.
        var naturalWidth = policy?.EnforceNatural8Digits == true ? CoaNumberingEngine.NaturalPostingDigitLength : 6;
        // Only company, branch and natural account are mandatory here, so blank activity, cost
        // center or project values are dropped from the built code rather than failing it.
        return new[]
        {
            Segment(SegmentCompany, "الشركة", "Company", 1, 2, true, "master:company"),
            Segment(SegmentBranch, "الفرع", "Branch", 2, 2, true, "master:branch"),
            Segment(SegmentActivity, "النشاط", "Activity", 3, 2, false, "master:activity", allowChangeAfterPosting: true),
            Segment(SegmentCostCenter, "مركز التكلفة", "Cost Center", 4, 3, false, "master:cost_center", allowChangeAfterPosting: true),
            Segment(SegmentProject, "المشروع", "Project", 5, 5, false, "master:project", allowChangeAfterPosting: true),
            Segment(SegmentNaturalAccount, "الحساب الطبيعي", "Natural Account", 6, naturalWidth, true, "master:account", allowChangeAfterPosting: false),
        };
    }

    /// <summary>نموذج تسلسل Oracle — 8 عناصر: الشركة، الفرع، نوع، مجموعة، نشاط، تكلفة، رئيسي، فرعي.</summary>
    public static IReadOnlyList<CoaSegmentDefinition> DefaultOracleFlexfieldSegments() => new[]
    {
        Segment(SegmentCompany, "الشركة", "Company", 1, 2, true, "master:company"),
        Segment(SegmentBranch, "الفرع", "Branch", 2, 2, true, "master:branch"),
        Segment(SegmentAccountType, "نوع الحساب", "Account Type", 3, 2, true, "derived:account_type"),
        Segment(SegmentAccountGroup, "مجموعة الحساب", "Account Group", 4, 2, true, "derived:account_group"),
        Segment(SegmentActivity, "النشاط", "Activity", 5, 2, false, "master:activity", allowChangeAfterPosting: true),
        Segment(SegmentCostCenter, "مركز التكلفة", "Cost Center", 6, 3, false, "master:cost_center", allowChangeAfterPosting: true),
        Segment(SegmentMainAccount, "الحساب الرئيسي", "Main Account", 7, 3, true, "master:account_main", allowChangeAfterPosting: false),
        Segment(SegmentSubAccount, "الحساب الفرعي", "Sub Account", 8, 4, true, "master:account_sub", allowChangeAfterPosting: false),
    };

    public static string BuildCombinationCode(
        IReadOnlyList<CoaSegmentDefinition> segments,
        IReadOnlyDictionary<string, string?> values,
        string? separatorOverride = null)
    {
        // Inactive segments are neither checked for values nor emitted, and SortOrder, not list
        // order, fixes each segment's position in the code.
        var ordered = segments
            .Where(s => string.Equals(s.Status, "Active", StringComparison.OrdinalIgnoreCase))
            .OrderBy(s => s.SortOrder)
            .ToList();
        if (ordered.Count == 0) return string.Empty;
        // The separator comes from the last segment in order; every preset segment uses "-", and a
        // blank or whitespace separator also falls back to "-".
        var separator = separatorOverride ?? ordered[^1].Separator;
        if (string.IsNullOrWhiteSpace(separator)) separator = "-";
        var parts = new List<string>();
        foreach (var segment in ordered)
        {
            // A missing or blank optional segment is skipped, so later parts shift left; a missing
            // mandatory one makes the whole result empty instead of a partial code.
            if (!values.TryGetValue(segment.Code, out var raw) || string.IsNullOrWhiteSpace(raw))
            {
                if (!segment.IsMandatory) continue;
                return string.Empty;
            }
            // Example: "7" at width 3 becomes "007", "A7" stays "A7", and "12345" at width 3 is
            // kept whole, not cut.
            var normalized = NormalizeValue(raw, segment.Width);
            parts.Add(normalized);
        }
        return string.Join(separator, parts);
    }

    /// <summary>
    /// Walks the Active segments in list order and stops at the first problem, returning a
    /// VALIDATION failure with an Arabic message; segment width is not checked here.
    /// </summary>
    public static Result ValidateCombination(IReadOnlyList<CoaSegmentDefinition> segments, IReadOnlyDictionary<string, string?> values)
    {
        foreach (var segment in segments.Where(s => string.Equals(s.Status, "Active", StringComparison.OrdinalIgnoreCase)))
        {
            // A missing key leaves raw null, which is treated the same as a blank value.
            values.TryGetValue(segment.Code, out var raw);
            if (segment.IsMandatory && string.IsNullOrWhiteSpace(raw))
                return Result.Fail("VALIDATION", $"العنصر {segment.NameAr} ({segment.Code}) إلزامي.");
            // Allowed characters are Unicode letters and digits plus '-', '.' and '_', so
            // char.IsLetterOrDigit also accepts non-Latin letters; blank optional values pass.
            if (!string.IsNullOrWhiteSpace(raw) && !raw.All(c => char.IsLetterOrDigit(c) || c == '-' || c == '.' || c == '_'))
                return Result.Fail("VALIDATION", $"قيمة العنصر {segment.Code} غير صالحة.");
        }
        return Result.Ok();
    }

    /// <summary>بناء قيم العناصر من حساب طبيعي وسياق التحليل — دائماً يحتوي الطبيعي.</summary>
    public static Dictionary<string, string> ValuesForAccount(
        Account account,
        string companyCode,
        string branchCode,
        string? activityCode = null,
        string? costCenterCode = null,
        string? projectCode = null,
        string? employeeCode = null,
        string? customerCode = null,
        string? departmentCode = null,
        string? supplierCode = null,
        string? warehouseCode = null,
        IReadOnlyList<CoaSegmentDefinition>? activeSegments = null,
        IReadOnlyDictionary<Guid, Account>? accountsById = null)
    {
        // The natural account code always goes in. Company and branch are stored as given, and
        // activity, cost center and project default to zero strings of 2, 3 and 5 characters only
        // when they are null.
        var natural = AccountNumbering.NaturalCode(account);
        var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            [SegmentCompany] = companyCode,
            [SegmentBranch] = branchCode,
            [SegmentActivity] = activityCode ?? "00",
            [SegmentCostCenter] = costCenterCode ?? "000",
            [SegmentProject] = projectCode ?? "00000",
            [SegmentNaturalAccount] = natural,
        };
        // The resolver gets the map to change in place and runs before the extra segments below;
        // the sub_account step keeps any value it set.
        if (activeSegments is not null && UsesOracleFlexfield(activeSegments))
            CoaOracleSegmentResolver.ApplyOracleFlexfieldSegments(values, activeSegments, account, accountsById);
        // Department falls back first to the trimmed cost center code and then to "000"; blank
        // here means null, empty or whitespace.
        if (SegmentActive(activeSegments, SegmentDepartment))
            values[SegmentDepartment] = string.IsNullOrWhiteSpace(departmentCode) ? (string.IsNullOrWhiteSpace(costCenterCode) ? "000" : costCenterCode!.Trim()) : departmentCode!.Trim();
        // Employee, customer, supplier and warehouse each get the trimmed caller value, or "00000"
        // when blank, and are added only when that segment is Active.
        if (SegmentActive(activeSegments, SegmentEmployee))
            values[SegmentEmployee] = string.IsNullOrWhiteSpace(employeeCode) ? "00000" : employeeCode!.Trim();
        if (SegmentActive(activeSegments, SegmentCustomer))
            values[SegmentCustomer] = string.IsNullOrWhiteSpace(customerCode) ? "00000" : customerCode!.Trim();
        if (SegmentActive(activeSegments, SegmentSupplier))
            values[SegmentSupplier] = string.IsNullOrWhiteSpace(supplierCode) ? "00000" : supplierCode!.Trim();
        if (SegmentActive(activeSegments, SegmentWarehouse))
            values[SegmentWarehouse] = string.IsNullOrWhiteSpace(warehouseCode) ? "00000" : warehouseCode!.Trim();
        // "000" is set only when nothing earlier, such as the Oracle resolver, has already filled
        // sub_account.
        if (SegmentActive(activeSegments, SegmentSubAccount) && !values.ContainsKey(SegmentSubAccount))
            values[SegmentSubAccount] = "000";
        return values;
    }

    /// <summary>
    /// A null list means no extra segment counts as active, so ValuesForAccount then returns just
    /// the six base keys.
    /// </summary>
    private static bool SegmentActive(IReadOnlyList<CoaSegmentDefinition>? segments, string code)
        => segments is not null && segments.Any(s => string.Equals(s.Code, code, StringComparison.OrdinalIgnoreCase)
            && string.Equals(s.Status, "Active", StringComparison.OrdinalIgnoreCase));

    public static string SerializeValues(IReadOnlyDictionary<string, string> values)
        => JsonSerializer.Serialize(values);

    /// <summary>
    /// Blank input, a JSON null literal or malformed JSON all give an empty case-insensitive map. A
    /// map parsed from JSON uses the default key comparer, so its keys match case-sensitively.
    /// </summary>
    public static Dictionary<string, string> DeserializeValues(string? json)
    {
        if (string.IsNullOrWhiteSpace(json)) return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        try
        {
            return JsonSerializer.Deserialize<Dictionary<string, string>>(json)
                ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }
        catch (JsonException)
        {
            return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Each call makes a new Guid, so repeated preset calls return segments with different Ids.
    /// Every preset segment starts Active with a "-" separator, defaults allowed, and is shown on
    /// journals and reports.
    /// </summary>
    private static CoaSegmentDefinition Segment(string code, string nameAr, string nameEn, int order, int width, bool mandatory, string sourceType, bool allowChangeAfterPosting = true) => new()
    {
        Id = Guid.NewGuid(),
        Code = code,
        NameAr = nameAr,
        NameEn = nameEn,
        SortOrder = order,
        Width = width,
        Separator = "-",
        IsMandatory = mandatory,
        AllowDefault = true,
        ShowOnJournal = true,
        ShowOnReports = true,
        AllowChangeAfterPosting = allowChangeAfterPosting,
        SourceType = sourceType,
        Status = "Active",
    };

    /// <summary>
    /// Values at or beyond the width, or any width of zero or less, come back only trimmed; shorter
    /// values are left-padded with zeros only when every character is a digit.
    /// </summary>
    private static string NormalizeValue(string raw, int width)
    {
        var trimmed = raw.Trim();
        if (width <= 0 || trimmed.Length >= width) return trimmed;
        return trimmed.All(char.IsDigit) ? trimmed.PadLeft(width, '0') : trimmed;
    }
}

/// <summary>تعريفات تسلسل الحساب الجاهزة حسب المؤسسة.</summary>
public static class CoaSegmentProfiles
{
    /// <summary>
    /// These are the profile keys accepted by SegmentsFor and listed in Catalog, compared
    /// case-insensitively.
    /// </summary>
    public const string Enterprise6 = "enterprise_6";
    public const string ErpSeven = "erp_seven";
    public const string OracleFlexfield8 = "oracle_flexfield_8";

    /// <summary>
    /// A null or unknown profile falls back to the six-segment enterprise layout with the default
    /// 6-digit natural account.
    /// </summary>
    public static IReadOnlyList<CoaSegmentDefinition> SegmentsFor(string? profile) =>
        string.Equals(profile, OracleFlexfield8, StringComparison.OrdinalIgnoreCase)
            ? CoaSegmentEngine.DefaultOracleFlexfieldSegments()
            : string.Equals(profile, ErpSeven, StringComparison.OrdinalIgnoreCase)
                ? CoaSegmentEngine.DefaultErpSevenSegments()
                : CoaSegmentEngine.DefaultEnterpriseSegments();

    /// <summary>
    /// Builds a new array on each access, pairing each profile key with Arabic and English display
    /// names.
    /// </summary>
    public static IReadOnlyList<(string Code, string NameAr, string NameEn)> Catalog => new[]
    {
        (Enterprise6, "مؤسسة — 6 عناصر (الوضع الحالي)", "Enterprise — 6 segments (legacy default)"),
        (ErpSeven, "ERP — 7 عناصر (01-02-003-1111001-001-0001-000)", "ERP — 7 segments (01-02-003-1111001-001-0001-000)"),
        (OracleFlexfield8, "Oracle Flexfield — 8 عناصر", "Oracle-style flexfield — 8 segments"),
    };
}
