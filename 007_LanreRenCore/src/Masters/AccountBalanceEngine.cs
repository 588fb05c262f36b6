namespace LanreRen.Core.Masters;

/// <summary>
/// Hesap bazında bakiye/mizan hesaplayıcı. Saf hesaplama
/// modeli — sabit ID yok. Fon dimension'ları dahil.
/// </summary>
public static class AccountBalanceEngine
{
    /// <summary>
    /// Tüm defter satırları + hesap planını alıp hesap bazında bakiye hesaplar.
    /// </summary>
    /// <param name="includeZero">Hareket ve bakiyesi 0 hesaplar da listeye girsin mi?</param>
    /// <param name="project">Proje/fon kodu — null/boş = tüm projeler.</param>
    /// <param name="costCenter">Maliyet yeri — null/boş = tüm maliyet yerleri.</param>
    public static IReadOnlyList<AccountBalanceSnapshot> Compute(
        IReadOnlyCollection<Account> accounts,
        IReadOnlyCollection<PostedLine> lines,
        DateTimeOffset? from = null,
        DateTimeOffset? to = null,
        string? project = null,
        string? costCenter = null,
        bool includeZero = false)
    {
        // Kod → hesap eşleme politikası: bkz. BuildCodeIndex.
        var byCodeToId = BuildCodeIndex(accounts);

        // ParentId → ChildIds haritası — bütünleşik bakiye (referans: _hiyerarsi_toplam) için.
        var childrenByParent = accounts
            .Where(a => a.ParentId != null)
            .GroupBy(a => a.ParentId!.Value)
            .ToDictionary(g => g.Key, g => g.Select(a => a.Id).ToList());

        // degisim-dagilimi eşleniği: proje/maliyet-yeri dimension'ları tüm TB
        // toplamlarının altına uygulanır; eşleşmeyen/boş satır dimension için de bu filtreden düşer
        // (dimension filtresi aktifken boş dimension bir eşleşme değildir).
        var projectKey = CoaDimensionRegistry.Normalize(project);
        var costCenterKey = CoaDimensionRegistry.Normalize(costCenter);
        var filtered = lines.Where(l => MatchesDimension(l, projectKey, costCenterKey)).ToList();

        // Hesap bazında açılış/dönem borç-alacak ve satır sayısı birikimi.
        var direct = new Dictionary<Guid, (decimal openDebit, decimal openCredit, decimal periodDebit, decimal periodCredit, int lineCount)>();
        foreach (var l in filtered)
        {
            // Lines are matched by their trimmed code against the same keys BuildCodeIndex
            // trimmed, so stray spaces in the ledger code still match.
            if (!byCodeToId.TryGetValue(l.AccountCode.Trim(), out var accountId))
            {
                continue; // planda karşılığı olmayan hesap kodu — sessizce atla
            }

            // A missing entry comes back as an all-zero tuple. That tuple is written back below,
            // so the first line for an account creates its entry.
            var cur = direct.GetValueOrDefault(accountId);
            // Lines dated before from go to opening. With no from, every line is period movement
            // and opening stays zero.
            if (from is not null && l.PostedAt < from.Value)
            {
                cur.openDebit += l.Debit;
                cur.openCredit += l.Credit;
            }
            else if (from is null || l.PostedAt >= from.Value)
            {
                // Lines after to add nothing to period totals, but they still fall through to the
                // line count below.
                if (to is null || l.PostedAt <= to.Value)
                {
                    cur.periodDebit += l.Debit;
                    cur.periodCredit += l.Credit;
                }
            }

            // Counts every line that passed the dimension filter and resolved to an account,
            // whatever its date. HasMovement is derived from this count.
            cur.lineCount++;
            direct[accountId] = cur;
        }

        // Bütünleşik toplam fonksiyonu — memoize'li; referans: _hiyerarsi_toplam (recursive DFS).
        var consolidatedCache = new Dictionary<Guid, decimal>();
        var byId = accounts.ToDictionary(a => a.Id);

        decimal DirectBalanceFor(Guid accountId)
        {
            if (!direct.TryGetValue(accountId, out var d))
            {
                return 0m;
            }

            if (!byId.TryGetValue(accountId, out var acc))
            {
                return Round(d.periodDebit - d.periodCredit); // bilinmeyen hesap ⇒ yalnız dönem, borç yönlü
            }

            // The direct balance includes the opening amounts. It is signed by the account's
            // normal side, so a positive value means the balance sits on that side.
            return Signed(NormalSide(acc), d.openDebit + d.periodDebit, d.openCredit + d.periodCredit);
        }

        // The rolled-up balance is the account's own direct balance plus the rolled-up balances of
        // all its children. The cache means each subtree is summed once, even though every account
        // in the loop asks for it.
        decimal ConsolidatedFor(Guid accountId)
        {
            if (consolidatedCache.TryGetValue(accountId, out var cached))
            {
                return cached;
            }

            var sum = DirectBalanceFor(accountId);
            if (childrenByParent.TryGetValue(accountId, out var children))
            {
                foreach (var childId in children)
                {
                    sum += ConsolidatedFor(childId);
                }
            }

            consolidatedCache[accountId] = sum;
            return sum;
        }

        var results = new List<AccountBalanceSnapshot>();
        foreach (var a in accounts.OrderBy(x => x.SortOrder).ThenBy(x => x.Code))
        {
            var d = direct.GetValueOrDefault(a.Id);
            var consolidated = ConsolidatedFor(a.Id);
            var directBalance = DirectBalanceFor(a.Id);
            var hasMovement = d.lineCount > 0;

            // Unless includeZero is set, an account is dropped only when it has no lines and both
            // its own and its rolled-up balance are zero. A parent whose children moved is kept.
            if (!includeZero && !hasMovement && directBalance == 0m && consolidated == 0m)
            {
                continue;
            }

            results.Add(new AccountBalanceSnapshot(
                a.Id,
                a.Code,
                a.LocalName ?? a.Name,
                a.ParentId,
                a.Kind ?? "Posting",
                NormalSide(a),
                Round(d.openDebit),
                Round(d.openCredit),
                Round(d.periodDebit),
                Round(d.periodCredit),
                directBalance,
                consolidated,
                hasMovement,
                d.lineCount));
        }

        return results;
    }

    /// <summary>
    /// Positive means the balance is on the normal side. For example, a Credit-normal account with
    /// 100 debit and 250 credit gives 150. Any other value, including null, is treated as
    /// debit-normal: 250 debit and 100 credit gives 150.
    /// </summary>
    public static decimal Signed(string normalBalance, decimal debit, decimal credit) =>
        Round(string.Equals(normalBalance, "Credit", StringComparison.OrdinalIgnoreCase)
            ? credit - debit
            : debit - credit);

    /// <summary>
    /// Kod → hesap eşleme politikası: hesabın Code, LocalCode ve doğal kod varyantlarının her biri
    /// tam eşitlikle hesaba eşlenir; aynı anahtar birden çok hesapta varsa ilk eklenen kazanır.
    /// </summary>
    public static Dictionary<string, Guid> BuildCodeIndex(IReadOnlyCollection<Account> accounts)
    {
        // StringComparer.OrdinalIgnoreCase — defter kodu hangi harf kullanımıyla saklarsa saklasın
        // doğrudan eşleşsin.
        var byCodeToId = new Dictionary<string, Guid>(StringComparer.OrdinalIgnoreCase);
        foreach (var a in accounts)
        {
            foreach (var key in new[] { a.Code, a.LocalCode, AccountNumbering.NaturalCode(a) })
            {
                if (!string.IsNullOrWhiteSpace(key))
                {
                    // TryAdd keeps the first account that claimed a key. A later account sharing a
                    // code, local code or natural code gets no mapping for it.
                    byCodeToId.TryAdd(key.Trim(), a.Id);
                }
            }
        }

        return byCodeToId;
    }

    /// <summary>The stored normal side, or the type's side when none is stored (blank).</summary>
    private static string NormalSide(Account account) =>
        string.IsNullOrWhiteSpace(account.NormalBalance) ? ChartOfAccounts.NormalBalanceFor(account.Type) : account.NormalBalance;

    private static bool MatchesDimension(PostedLine line, string projectKey, string costCenterKey)
    {
        // An empty normalized key turns that dimension's filter off. When a filter is active, a
        // line whose dimension is blank does not match.
        if (projectKey.Length > 0 &&
            !string.Equals(CoaDimensionRegistry.Normalize(line.Project), projectKey, StringComparison.Ordinal))
        {
            return false;
        }

        if (costCenterKey.Length > 0 &&
            !string.Equals(CoaDimensionRegistry.Normalize(line.CostCenter), costCenterKey, StringComparison.Ordinal))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Rounds to 4 decimals with midpoints moving away from zero. For example, 1.23455 becomes
    /// 1.2346 and -1.23455 becomes -1.2346.
    /// </summary>
    private static decimal Round(decimal value) => decimal.Round(value, 4, MidpointRounding.AwayFromZero);
}
