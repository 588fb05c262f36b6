using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Masters;

/// <summary>عنصر من قالب دليل الحسابات قبل التطبيق على ECOA.</summary>
public sealed record CoaTemplateAccount(
    string Code,
    string NameAr,
    string Type,
    /// <summary>رمز البند الفرعي في ملف Oracle (يُربط بنوع الحساب الداخلي).</summary>
    string? ParentSubHeaderCode = null);

/// <summary>صف معاينة عند الاستيراد.</summary>
public sealed record CoaTemplatePreviewRow(
    string Code,
    string QualifiedCode,
    string? Name,
    string? Type,
    string? ParentCode,
    string Status,
    string Conflict);
