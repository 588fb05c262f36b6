namespace LanreRen.Core.Output;

/// <summary>
/// Registered kind of output the ERP can render.
/// </summary>
public sealed class DocumentDefinition
{
	public Guid Id { get; set; }

	public string Code { get; set; } = string.Empty;

	public string NameAr { get; set; } = string.Empty;

	public string Category { get; set; } = "transaction";

	/// <summary>Default data source the rendered context is drawn from.</summary>
	public string Source { get; set; } = string.Empty;

	public bool IsActive { get; set; } = true;
}

/// <summary>
/// Rendering template for one document definition, per tenant/company/language.
/// </summary>
	public sealed class DocumentTemplate
	{
		public Guid Id { get; set; }

		public Guid TenantId { get; set; }

		public Guid? CompanyId { get; set; }

		public Guid DefinitionId { get; set; }

		public string Code { get; set; } = string.Empty;

		public string NameAr { get; set; } = string.Empty;

		public string Language { get; set; } = "ar";

		public string Direction { get; set; } = "rtl";

		public string PaperSize { get; set; } = "A4";

		public bool IsDefault { get; set; }

		public bool IsSystem { get; set; }

		/// <summary>System or Custom.</summary>
		public string Kind { get; set; } = "System";

		/// <summary>Draft | Published.</summary>
		public string Status { get; set; } = "Published";

		public int Version { get; set; } = 1;

		public string BodyHtml { get; set; } = string.Empty;

		public DateTimeOffset UpdatedAt { get; set; }
	}

/// <summary>
/// Deterministic template resolution among published templates: a legal invoice
/// template for the country first, then the company's language-matching template,
/// then the company's default, then the tenant-wide default of that language, then
/// the tenant default, then any system template.
/// </summary>
public static class DocumentOutputResolver
{
	public static DocumentTemplate? Resolve(
		IReadOnlyList<DocumentTemplate> templates,
		Guid definitionId,
		Guid? companyId,
		string language,
		string? countryCode = null,
		string? source = null)
	{
		// Any language not starting with "en", including blank, resolves to "ar".
		var lang = string.IsNullOrWhiteSpace(language) ? "ar"
			: language.StartsWith("en", StringComparison.OrdinalIgnoreCase) ? "en"
			: "ar";

		// Drafts are never resolved; status is compared case-sensitively.
		var published = templates.Where(t => t.DefinitionId == definitionId && t.Status == "Published")
			.ToList();

		// Invoices for Egypt and Saudi Arabia use their legal template when one is published.
		string? legalCode = LegalTemplateCode(source, countryCode);
		// The legal template takes precedence over every company and tenant template. If it isn't
		// published, resolution falls through to the normal order.
		if (!string.IsNullOrWhiteSpace(legalCode))
		{
			var legal = published.FirstOrDefault(t => t.Code.Equals(legalCode, StringComparison.OrdinalIgnoreCase));
			if (legal is not null)
			{
				return legal;
			}
		}

		// Order matters: each step is tried only if all earlier steps found nothing. A null
		// companyId matches tenant-wide templates in the first two steps. Within a step, list
		// order decides.
		return published.FirstOrDefault(t => t.CompanyId == companyId && t.Language == lang)
			?? published.FirstOrDefault(t => t.CompanyId == companyId && t.IsDefault)
			?? published.FirstOrDefault(t => !t.CompanyId.HasValue && t.Language == lang && t.IsDefault)
			?? published.FirstOrDefault(t => !t.CompanyId.HasValue && t.IsDefault)
			?? published.FirstOrDefault(t => t.IsSystem);
	}

	/// <summary>Legal invoice template code for EG and SA; <c>null</c> for other
	/// countries or non-invoice sources.</summary>
	private static string? LegalTemplateCode(string? source, string? countryCode)
	{
		// Only the "invoice" source has legal templates. The country code is trimmed and
		// upper-cased, so " eg" gives "invoice.legal.eg".
		if (!string.Equals(source, "invoice", StringComparison.OrdinalIgnoreCase)) return null;
		return countryCode?.Trim().ToUpperInvariant() switch
		{
			"EG" => "invoice.legal.eg",
			"SA" => "invoice.legal.sa",
			_ => null,
		};
	}
}
