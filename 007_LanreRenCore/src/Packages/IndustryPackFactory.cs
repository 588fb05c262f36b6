/*
 * Builds synthetic industry manifests for each taxonomy node that has no authored manifest with
 * the same id, and looks up industry packs by activity code. Each synthetic pack borrows its
 * capabilities from the authored industry pack whose IndustryCode matches the node's capability
 * pack, falling back to the "services" pack. Merge appends these to the authored list, while
 * FindIndustry and IndustryDependencyMatches map an activity through the taxonomy node's own code
 * or its capability pack. PackageEntitlementRules.CanInstall uses IndustryDependencyMatches to
 * check industry dependencies.
 */
using LanreRen.Core.Activity;

namespace LanreRen.Core.Packages;

/// <summary>Synthesizes wired satellite packs from authored activity codes.</summary>
public static class IndustryPackFactory
{
	public const string LiveServices = "industry.services";
	public const string LiveTrading = "industry.trading";
	public const string LiveRetail = "industry.retail";

	/// <summary>
	/// Returns catalog additions only for activity codes missing from <paramref name="authored"/>.
	/// Never overwrites an authored satellite with the same id.
	/// </summary>
	public static IReadOnlyList<PackageManifest> Satellites(IEnumerable<PackageManifest> authored)
	{
		var list = authored.ToList();
		// When several authored industry packs share an IndustryCode, compared case-insensitively,
		// only the first one is kept as the capability source.
		var live = list.Where(p => p.Kind.Equals("industry", StringComparison.OrdinalIgnoreCase)
			&& !string.IsNullOrWhiteSpace(p.IndustryCode))
			.GroupBy(p => p.IndustryCode!, StringComparer.OrdinalIgnoreCase)
			.ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

		var synthetic = new List<PackageManifest>();
		// Nodes are ordered by code, so the output order is the same on every call.
		foreach (var node in ActivityTaxonomy.All().OrderBy(n => n.Code))
		{
			var id = IdFor(node.Code);
			// This checks authored packs of every kind, so an authored id always wins over a
			// synthetic one.
			if (list.Any(p => p.Id.Equals(id, StringComparison.OrdinalIgnoreCase)))
				continue;

			var livePack = live.GetValueOrDefault(node.CapabilityPack) ?? live.GetValueOrDefault("services");
			// With no matching pack, the defaults are party.customer and party.supplier;
			// "doctype." capabilities are never copied.
			var caps = (livePack?.Capabilities ?? ["party.customer", "party.supplier"])
				.Where(c => !c.StartsWith("doctype.", StringComparison.OrdinalIgnoreCase))
				.Distinct(StringComparer.OrdinalIgnoreCase)
				.ToList();

			var deps = new List<string>();
			var liveId = IdFor(node.CapabilityPack);
			// A dependency is added only for a non-live node whose capability pack differs from
			// its code and exists as an authored pack id.
			if (!node.LivePack
				&& !string.Equals(node.Code, node.CapabilityPack, StringComparison.OrdinalIgnoreCase)
				&& list.Any(p => p.Id.Equals(liveId, StringComparison.OrdinalIgnoreCase)))
				deps.Add(liveId);

			synthetic.Add(new PackageManifest
			{
				Id = id,
				Version = "1.0.0",
				Kind = "industry",
				DisplayName = node.NameEn,
				IndustryCode = node.Code,
				Dependencies = deps,
				Capabilities = caps,
			});
		}

		return synthetic;
	}

	public static IReadOnlyList<PackageManifest> Merge(IEnumerable<PackageManifest> authored)
	{
		var list = authored.ToList();
		// Satellites copies its input with ToList before AddRange changes the list.
		list.AddRange(Satellites(list));
		return list;
	}

	public static PackageManifest? FindIndustry(IPackageCatalog catalog, string industryCode)
		=> FindIndustry(catalog.All(), industryCode);

	public static PackageManifest? FindIndustry(IEnumerable<PackageManifest> catalog, string industryCode)
	{
		var node = ActivityTaxonomy.Resolve(industryCode);
		var industries = catalog.Where(p => p.Kind.Equals("industry", StringComparison.OrdinalIgnoreCase))
			.ToList();
		// A pack for the exact node code is preferred over one for its capability pack.
		return industries.FirstOrDefault(p =>
			string.Equals(p.IndustryCode, node.Code, StringComparison.OrdinalIgnoreCase))
			?? industries.FirstOrDefault(p =>
				string.Equals(p.IndustryCode, node.CapabilityPack, StringComparison.OrdinalIgnoreCase));
	}

	public static bool IndustryDependencyMatches(PackageManifest industryPack, string? companyOrBranchActivity)
	{
		if (string.IsNullOrWhiteSpace(industryPack.IndustryCode) || string.IsNullOrWhiteSpace(companyOrBranchActivity))
			return false;
		if (industryPack.IndustryCode.Equals(companyOrBranchActivity, StringComparison.OrdinalIgnoreCase))
			return true;
		// After a direct code match fails, the activity is resolved through the taxonomy so child
		// activities match their parent capability pack.
		var node = ActivityTaxonomy.Resolve(companyOrBranchActivity);
		return node.Code.Equals(industryPack.IndustryCode, StringComparison.OrdinalIgnoreCase)
			|| node.CapabilityPack.Equals(industryPack.IndustryCode, StringComparison.OrdinalIgnoreCase);
	}

	public static string IdFor(string code) => $"industry.{ActivityTaxonomy.Normalize(code)}";
}
