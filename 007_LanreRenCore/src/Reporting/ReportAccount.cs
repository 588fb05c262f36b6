/*
 * Positional record holding an account's code, local code, type and name, compared by value.
 */
namespace LanreRen.Core.Reporting;

public sealed record ReportAccount(string Code, string LocalCode, string Type, string Name);
