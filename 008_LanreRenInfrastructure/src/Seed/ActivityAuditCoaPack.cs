/*
 * Upserts a small fixed chart of posting accounts for one company branch. Company and branch codes
 * are read from the database, falling back to the request's company code and "MAIN".
 * CoaStructureBootstrap then ensures the header structure. All branch accounts are loaded once,
 * each listed entry is matched by natural code or created, and every field is then rewritten,
 * including the qualified code, names, type, header parent and hierarchy. Reruns therefore refresh
 * existing rows instead of duplicating them, and a single save commits the batch.
 */
using LanreRen.Core.Masters;
using LanreRen.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.Seed;

// شجرة حسابات مراجعة (أدنى) — upsert: لا تُكرّر العقد.
public static class ActivityAuditCoaPack
{
    public static async Task EnsureAsync(LanreRenDbContext db, CompanyProvisionRequest request, CancellationToken ct)
    {
        var companyCode = await db.Companies.Where(c => c.Id == request.CompanyId).Select(c => c.Code).SingleOrDefaultAsync(ct)
            ?? request.CompanyCode;
        var branchCode = await db.Branches.Where(b => b.Id == request.BranchId).Select(b => b.Code).SingleOrDefaultAsync(ct)
            ?? "MAIN";
        // This must run before the accounts are loaded, because parent headers are looked up only
        // in that loaded list.
        await CoaStructureBootstrap.EnsureStructureAsync(db, request.TenantId, request.CompanyId, request.BranchId, companyCode, branchCode, ct);

        var existing = await db.Accounts
            .Where(a => a.CompanyId == request.CompanyId && a.BranchId == request.BranchId)
            .ToListAsync(ct);

        foreach (var (code, name, type) in Accounts)
        {
            // Matching uses the natural code ignoring case, so a rerun finds the row created
            // earlier even though its stored Code is qualified.
            var account = existing.FirstOrDefault(a =>
                string.Equals(AccountNumbering.NaturalCode(a), code, StringComparison.OrdinalIgnoreCase));
            var parentCode = ParentCodeFor(code);
            // Only a Header account qualifies as parent; if none matches, ParentId becomes null
            // and ApplyHierarchy receives null.
            var parent = existing.FirstOrDefault(a =>
                string.Equals(AccountNumbering.NaturalCode(a), parentCode, StringComparison.OrdinalIgnoreCase)
                && a.Kind == "Header");

            if (account is null)
            {
                account = new Account
                {
                    Id = Guid.NewGuid(),
                    TenantId = request.TenantId,
                    CompanyId = request.CompanyId,
                    BranchId = request.BranchId,
                };
                db.Accounts.Add(account);
                // The new account also goes into the in-memory list, so later iterations that
                // search existing can see it.
                existing.Add(account);
            }

            account.Code = AccountNumbering.Qualify(companyCode, branchCode, code);
            account.LocalCode = code;
            account.Name = name;
            account.LocalName = name;
            account.Type = type;
            account.Kind = "Posting";
            account.Status = "Active";
            account.ParentId = parent?.Id;
            account.NormalBalance = ChartOfAccounts.NormalBalanceFor(type);
            // A numeric code such as "5110" gives sort order 5110; a non-numeric code falls back
            // to 0.
            account.SortOrder = int.TryParse(code, out var sortOrder) ? sortOrder : 0;
            ChartOfAccounts.ApplyHierarchy(account, parent);
        }

        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Any code not listed falls to "51", which covers 5000, 5100, 5200 and 5110 in the Accounts
    /// table.
    /// </summary>
    private static string ParentCodeFor(string code) => code switch
    {
        "1110" or "1200" or "1300" or "1400" => "11",
        "2100" or "2300" => "21",
        "3100" => "31",
        "4000" => "41",
        _ => "51",
    };

    private static readonly (string Code, string Name, string Type)[] Accounts =
    {
        ("1110", "Bank", "Asset"),
        ("1200", "Accounts Receivable", "Asset"),
        ("1300", "Inventory", "Asset"),
        ("1400", "VAT Receivable", "Asset"),
        ("2100", "Accounts Payable", "Liability"),
        ("2300", "VAT Payable", "Liability"),
        ("3100", "Equity", "Equity"),
        ("4000", "Revenue", "Income"),
        ("5000", "Operating Expense", "Expense"),
        ("5100", "Cost of Sales", "Expense"),
        ("5200", "General Expense", "Expense"),
        ("5110", "Project Expense", "Expense"),
    };
}
