using System.Text.RegularExpressions;

namespace LanreRen.Core.Data;

/// <summary>
/// القواعد التقنية والثوابت لتحديث السكيمة الذاتي. التحديث إضافي فقط لا يحذف شيئاً
/// (DOC-0138)؛ أي عبارة مدمّرة تُرفض قبل أن تُنفَّذ.
/// </summary>
public static class SchemaUpgradeRules
{
    /// <summary>إصدار سكيمة قاعدة العمل التي يتوقّعها هذا الإصدار من البرنامج.</summary>
    public const string ProgramSchema = "2026.09.09-doc-0138";

    public const string Specification = "DOC-0138";
    public const string ScreenId = "AD-SCHEMA";
    public const string MenuId = "schema";

    /// <summary>يرفض العبارات المدمّرة (DROP/TRUNCATE/DELETE FROM وحذف الأعمدة).</summary>
    public static bool IsDestructiveSql(string sql)
    {
        // Anything the installer rule rejects is rejected here as well. This method only widens
        // that set.
        if (Desktop.WindowsInstallRules.IsDestructiveSql(sql))
        {
            return true;
        }

        // This adds ALTER TABLE forms that drop without the COLUMN keyword, e.g. "ALTER TABLE t
        // DROP c". The table name must be a single token without spaces.
        return Regex.IsMatch(sql,
            @"\b(DROP\s+COLUMN|TRUNCATE|DELETE\s+FROM|ALTER\s+TABLE\s+\S+\s+DROP)\b",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    }

    /// <summary>يرمي استثناءً لأي عبارة مدمّرة قبل تنفيذها.</summary>
    public static void GuardSql(string sql)
    {
        // This throws instead of returning a flag, so the statement cannot run by ignoring a
        // result.
        if (IsDestructiveSql(sql))
        {
            throw new InvalidOperationException(
                "تحديث السكيمة لا يحذف جداول أو أعمدة أو بيانات.");
        }
    }
}
