/*
 * Holds one company's installation row for a package and the rules that move it between Available,
 * Installed and RolledBack. CanInstall checks a manifest's dependencies against the catalog, the
 * company's activity and the installed ids. ApplyInstall and ApplyRollback then change the row in
 * place.
 */
namespace LanreRen.Core.Packages;

/// <summary>Installation state of one package for one company.</summary>
public sealed class PackageEntitlement
{
	public Guid Id { get; set; }

	public Guid TenantId { get; set; }

	public Guid CompanyId { get; set; }

	public string PackageId { get; set; } = string.Empty;

	public string Version { get; set; } = string.Empty;

	public string? PreviousVersion { get; set; }

	public string Status { get; set; } = PackageEntitlementRules.Available;

	public DateTimeOffset InstalledAt { get; set; }

	public Guid? InstalledBy { get; set; }

	public DateTimeOffset UpdatedAt { get; set; }
}

/// <summary>Pure install/rollback rules for package entitlements.</summary>
public static class PackageEntitlementRules
{
	public const string Available = "Available";

	public const string Installed = "Installed";

	public const string RolledBack = "RolledBack";

	public static bool IsInstalled(PackageEntitlement row)
		=> string.Equals(row.Status, Installed, StringComparison.OrdinalIgnoreCase);

	public static BuildingBlocks.Result CanInstall(
		PackageManifest pack,
		IReadOnlyList<PackageManifest> catalog,
		string? industryCode,
		IReadOnlyCollection<string> installedPackageIds)
	{
		if (string.IsNullOrWhiteSpace(pack.Id))
			return BuildingBlocks.Result.Fail("NOT_FOUND", "Unknown package.");

		// Dependencies are checked in order, and the first failing one decides the result.
		foreach (var dep in pack.Dependencies)
		{
			var match = catalog.FirstOrDefault(p => p.Id.Equals(dep, StringComparison.OrdinalIgnoreCase));
			if (match is null)
				return BuildingBlocks.Result.Fail("VALIDATION", $"Missing dependency {dep}.");

			// An industry dependency is met when the company or branch activity matches it or it
			// is already installed.
			if (match.Kind.Equals("industry", StringComparison.OrdinalIgnoreCase))
			{
				var declared = IndustryPackFactory.IndustryDependencyMatches(match, industryCode);
				var installed = installedPackageIds.Contains(match.Id, StringComparer.OrdinalIgnoreCase);
				if (!declared && !installed)
					return BuildingBlocks.Result.Fail("CONFLICT", $"Industry dependency {dep} is not active.");
				continue;
			}

			// Country dependencies only need to exist in the catalog; other kinds must be
			// installed.
			if (!match.Kind.Equals("country", StringComparison.OrdinalIgnoreCase)
				&& !installedPackageIds.Contains(match.Id, StringComparer.OrdinalIgnoreCase))
				return BuildingBlocks.Result.Fail("CONFLICT", $"Package {dep} must be installed first.");
		}

		return BuildingBlocks.Result.Ok();
	}

	public static void ApplyInstall(PackageEntitlement row, PackageManifest pack, DateTimeOffset now, Guid? userId)
	{
		// PreviousVersion changes only on a version change over an installed row, so reinstalling
		// the same version keeps the earlier value.
		if (IsInstalled(row) && !string.Equals(row.Version, pack.Version, StringComparison.OrdinalIgnoreCase))
			row.PreviousVersion = row.Version;

		row.PackageId = pack.Id;
		row.Version = pack.Version;
		row.Status = Installed;
		// The first install time is kept on later upgrades.
		row.InstalledAt = row.InstalledAt == default ? now : row.InstalledAt;
		row.InstalledBy = userId ?? row.InstalledBy;
		row.UpdatedAt = now;
	}

	public static BuildingBlocks.Result ApplyRollback(PackageEntitlement row, DateTimeOffset now)
	{
		if (!IsInstalled(row))
			return BuildingBlocks.Result.Fail("CONFLICT", "Package is not installed.");

		// Example: Version 2.0.0 and PreviousVersion 1.0.0 swap to 1.0.0 and 2.0.0, and the row
		// stays Installed, so a second rollback swaps them back.
		if (!string.IsNullOrWhiteSpace(row.PreviousVersion) && !string.Equals(row.PreviousVersion, row.Version, StringComparison.OrdinalIgnoreCase))
		{
			(row.Version, row.PreviousVersion) = (row.PreviousVersion!, row.Version);
			row.Status = Installed;
		}
		else
		{
			// With no earlier version to return to, the row leaves Installed, and any further
			// rollback fails with CONFLICT.
			row.Status = RolledBack;
		}

		row.UpdatedAt = now;
		return BuildingBlocks.Result.Ok();
	}

	/// <summary>Public status; missing or not-installed rows report <see cref="Available"/>.</summary>
	public static string PublicStatus(PackageEntitlement? row)
		=> row is null || !IsInstalled(row) ? Available : Installed;
}
