namespace LanreRen.Core.Data;

/// <summary>
/// يسجّل كل تحديث تلقائي لسكيمة قاعدة العمل (DOC-0138): الإصدار المطبّق،
/// وكم كان هناك من تغييرات معلّقة، والجداول والأعمدة المضافة.
/// </summary>
public sealed class SchemaUpgradeRun
{
    public Guid Id { get; set; }

    /// <summary>إصدار سكيمة البرنامج المطبَّق على هذه القاعدة (مثال: 2026.09.09-doc-0138).</summary>
    public string ProgramSchema { get; set; } = Data.SchemaUpgradeRules.ProgramSchema;

    /// <summary>المزود الذي جرى التحديث فيه (MySql / SqlAnywhere).</summary>
    public string Provider { get; set; } = "";

    /// <summary>
    /// This has no default, so the caller must set it. Otherwise it stays at the DateTimeOffset
    /// minimum.
    /// </summary>
    public DateTimeOffset AppliedAt { get; set; }

    /// <summary>عدد التغييرات المعلّقة (جداول ناقصة + أعمدة ناقصة) قبل التحديث.</summary>
    public int PendingBefore { get; set; }

    /// <summary>الجداول التي جرى إنشاؤها، مرمّزة JSON.</summary>
    public string AddedTablesJson { get; set; } = "[]";

    /// <summary>الأعمدة التي جرى إضافتها، مرمّزة JSON.</summary>
    public string AddedColumnsJson { get; set; } = "[]";

    public string Notes { get; set; } = "";
}
