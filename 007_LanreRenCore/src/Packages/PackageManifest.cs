/*
 * Describes one package: its id and version, its Kind (checked elsewhere against "industry" and
 * "country"), the ids it depends on, its capabilities, and optional locale, currency and country
 * or industry codes.
 */
namespace LanreRen.Core.Packages;

public sealed class PackageManifest
{
	public string? Locale { get; set; }

	public string? Currency { get; set; }

	public bool Rtl { get; set; }

	public string? CountryCode { get; set; }
	public string? IndustryCode { get; set; }

	public string Id { get; set; } = string.Empty;

	public string Version { get; set; } = "1.0.0";

	public string Kind { get; set; } = string.Empty;

	public string DisplayName { get; set; } = string.Empty;

	public List<string> Dependencies { get; set; } = [];

	public List<string> Capabilities { get; set; } = [];

	public List<string> Languages { get; set; } = [];
}
