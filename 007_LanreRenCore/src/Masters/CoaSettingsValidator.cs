/*
 * Checks that account codes stored in default-account settings exist in the given accounts and can
 * be posted to. A key qualifies when it starts with "default" and contains "Account", both
 * case-insensitive, and its value is a non-blank JSON string. Every problem is collected and
 * returned together as one VALIDATION failure.
 */
using System.Text.Json;
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Masters;

/// <summary>التحقق من حسابات فروقات العملة وغيرها من إعدادات COA المرتبطة بدليل الحسابات.</summary>
public static class CoaSettingsValidator
{
    public static Result ValidateDefaultAccounts(
        IReadOnlyDictionary<string, JsonElement> settings,
        IReadOnlyCollection<Account> accounts)
    {
        var errors = new List<string>();
        foreach (var (key, element) in settings)
        {
            if (!key.StartsWith("default", StringComparison.OrdinalIgnoreCase)) continue;
            if (!key.Contains("Account", StringComparison.OrdinalIgnoreCase)) continue;
            // Numbers, nulls and other non-string values are skipped without error.
            if (element.ValueKind != JsonValueKind.String) continue;
            var code = element.GetString();
            if (string.IsNullOrWhiteSpace(code)) continue;
            var account = ChartOfAccounts.Find(accounts, code);
            if (account is null)
            {
                errors.Add($"{key}: الحساب {code} غير موجود في دليل هذا الفرع.");
                continue;
            }
            if (!ChartOfAccounts.CanPost(account))
                errors.Add($"{key}: الحساب {account.Code} غير قابل للترحيل (تجميعي/معطّل/مجمّد).");
        }

        return errors.Count == 0 ? Result.Ok() : Result.Fail("VALIDATION", string.Join(" ", errors));
    }
}
