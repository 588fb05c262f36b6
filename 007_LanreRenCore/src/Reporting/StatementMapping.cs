namespace LanreRen.Core.Reporting;

/// <summary>
/// Financial-statement classification helpers (default-template semantics).
/// </summary>
public static class StatementMapping
{
	/// <summary>
	/// Statement section for an account type. Anything else maps to <c>Unknown</c>.
	/// </summary>
	public static string Line(string type)
	{
		// Matching is exact and case-sensitive, so "income" maps to Unknown.
		return type switch
		{
			"Income" => "Income",
			"Expense" => "Expense",
			"Asset" => "Asset",
			"Liability" => "Liability",
			"Equity" => "Equity",
			_ => "Unknown",
		};
	}

	/// <summary>Income statement presentation for income/expense accounts.</summary>
	public static bool IsProfitLoss(string type)
	{
		return type == "Income" || type == "Expense";
	}

	/// <summary>Balance-sheet presentation for asset/liability/equity accounts.</summary>
	public static bool IsBalanceSheet(string type)
	{
		return type == "Asset"
			|| type == "Liability"
			|| type == "Equity";
	}

	/// <summary>Net balance: debit-normal for assets and expenses, credit-normal otherwise.</summary>
	public static decimal Signed(string type, decimal debit, decimal credit)
	{
		// Assets and expenses are debit-normal, so debit 100 and credit 30 give 70; every other
		// type, including unknown ones, gives credit minus debit, here -70.
		return type == "Asset" || type == "Expense" ? debit - credit : credit - debit;
	}

	/// <summary>
	/// Resolve an account by exact code, local code, or a "/"-separated code suffix.
	/// </summary>
	public static ReportAccount? Find(IEnumerable<ReportAccount> accounts, string? code)
	{
		// A null or blank code finds nothing rather than matching any account.
		if (string.IsNullOrWhiteSpace(code)) return null;
		var wanted = code.Trim();
		// The first account that matches wins, in input order. "1100" matches code "A/1100"
		// through the suffix rule, but not "A1100".
		return accounts.FirstOrDefault(a =>
			a.Code.Equals(wanted, StringComparison.OrdinalIgnoreCase)
			|| a.LocalCode.Equals(wanted, StringComparison.OrdinalIgnoreCase)
			|| a.Code.EndsWith("/" + wanted, StringComparison.OrdinalIgnoreCase));
	}
}
