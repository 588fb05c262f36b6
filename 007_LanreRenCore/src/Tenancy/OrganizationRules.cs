using LanreRen.BuildingBlocks;
using LanreRen.Core.Activity;
using LanreRen.Core.Localization;

namespace LanreRen.Core.Tenancy;

/// <summary>
/// Normalisation and guard rules for companies and branches. The Normalize methods change the row
/// in place before validating, so the row stays changed even when validation fails.
/// </summary>
public static class OrganizationRules
{
    public const string Active = "Active";
    public const string Inactive = "Inactive";

    public static Result NormalizeCompany(Company company)
    {
        company.Code = (company.Code ?? string.Empty).Trim();
        company.Name = (company.Name ?? string.Empty).Trim();
        company.LocalName = string.IsNullOrWhiteSpace(company.LocalName) ? company.Name : company.LocalName.Trim();
        company.ShortName = Blank(company.ShortName);
        company.TaxId = Blank(company.TaxId);
        company.Phone = Blank(company.Phone);
        company.Email = Blank(company.Email);
        company.Website = Blank(company.Website);
        company.AddressLine = Blank(company.AddressLine);
        company.BuildingNo = Blank(company.BuildingNo);
        company.Street = Blank(company.Street);
        company.City = Blank(company.City);
        company.PostalCode = Blank(company.PostalCode);
        company.Notes = Blank(company.Notes);
        company.CountryCode = (company.CountryCode ?? string.Empty).Trim().ToUpperInvariant();
        company.CurrencyCode = (company.CurrencyCode ?? string.Empty).Trim().ToUpperInvariant();
        // A blank locale takes the product default (the first catalog language).
        company.Locale = string.IsNullOrWhiteSpace(company.Locale) ? I18nCatalog.Languages[0].Code : company.Locale.Trim();
        // The activity is stored in canonical form; a blank one resolves to the services root.
        company.IndustryCode = ActivityTaxonomy.Resolve(company.IndustryCode).Code;

        var status = NormalizeStatus(company.Status);
        if (status is null)
            return Result.Fail("VALIDATION", "Company status must be Active or Inactive.");
        company.Status = status;

        if (company.Code.Length == 0 || company.Code.Length > 64)
            return Result.Fail("VALIDATION", "Company code is required (at most 64 characters).");
        if (company.Name.Length == 0)
            return Result.Fail("VALIDATION", "Company name is required.");
        if (company.CountryCode.Length != 2 || !company.CountryCode.All(char.IsAsciiLetter))
            return Result.Fail("VALIDATION", "Country code must be a two-letter ISO code.");
        if (company.CurrencyCode.Length != 3 || !company.CurrencyCode.All(char.IsAsciiLetter))
            return Result.Fail("VALIDATION", "Currency code must be a three-letter ISO code.");
        if (company.FiscalYearStartMonth is < 1 or > 12)
            return Result.Fail("VALIDATION", "Fiscal year start month must be between 1 and 12.");
        return Result.Ok();
    }

    public static Result NormalizeBranch(Branch branch)
    {
        branch.Code = (branch.Code ?? string.Empty).Trim();
        branch.Name = (branch.Name ?? string.Empty).Trim();
        branch.LocalName = string.IsNullOrWhiteSpace(branch.LocalName) ? branch.Name : branch.LocalName.Trim();
        // A blank activity stays empty: the branch then follows its company's activity.
        branch.IndustryCode = string.IsNullOrWhiteSpace(branch.IndustryCode)
            ? null
            : ActivityTaxonomy.Resolve(branch.IndustryCode).Code;
        branch.Phone = Blank(branch.Phone);
        branch.AddressLine = Blank(branch.AddressLine);
        branch.City = Blank(branch.City);
        branch.Notes = Blank(branch.Notes);

        var status = NormalizeStatus(branch.Status);
        if (status is null)
            return Result.Fail("VALIDATION", "Branch status must be Active or Inactive.");
        branch.Status = status;

        if (branch.Code.Length == 0 || branch.Code.Length > 64)
            return Result.Fail("VALIDATION", "Branch code is required (at most 64 characters).");
        if (branch.Name.Length == 0)
            return Result.Fail("VALIDATION", "Branch name is required.");
        return Result.Ok();
    }

    /// <summary>
    /// <paramref name="activeCount"/> counts the active units including the one being deactivated;
    /// the last active company cannot be deactivated.
    /// </summary>
    public static Result CanDeactivateCompany(int activeCount, bool deactivating) =>
        deactivating && activeCount <= 1
            ? Result.Fail("CONFLICT", "At least one active company must remain.")
            : Result.Ok();

    /// <summary>Same counting as <see cref="CanDeactivateCompany"/>, within one company.</summary>
    public static Result CanDeactivateBranch(int activeCount, bool deactivating) =>
        deactivating && activeCount <= 1
            ? Result.Fail("CONFLICT", "A company must keep at least one active branch.")
            : Result.Ok();

    /// <summary>A branch stays with the company it was created under.</summary>
    public static Result ValidateBranchCompany(Guid currentCompanyId, Guid requestedCompanyId) =>
        currentCompanyId == requestedCompanyId
            ? Result.Ok()
            : Result.Fail("FORBIDDEN", "A branch cannot be moved to another company.");

    /// <summary>
    /// Leaves exactly one default among the active branches passed in (one company's branches):
    /// the first one already flagged, else the active branch with the lowest code. Inactive
    /// branches lose the flag. Values that already hold are not rewritten.
    /// </summary>
    public static void EnsureOneDefault(IEnumerable<Branch> branches)
    {
        var list = branches.ToList();
        foreach (var branch in list.Where(b => !IsActive(b) && b.IsDefault))
            branch.IsDefault = false;

        var active = list.Where(IsActive).ToList();
        if (active.Count == 0)
            return;

        var keep = active.FirstOrDefault(b => b.IsDefault)
            ?? active.OrderBy(b => b.Code, StringComparer.OrdinalIgnoreCase).First();
        foreach (var branch in active)
        {
            var isDefault = ReferenceEquals(branch, keep);
            if (branch.IsDefault != isDefault)
                branch.IsDefault = isDefault;
        }
    }

    private static bool IsActive(Branch branch) =>
        string.Equals(branch.Status, Active, StringComparison.OrdinalIgnoreCase);

    /// <summary>Blank means Active; other values map to the canonical casing, or null when unknown.</summary>
    private static string? NormalizeStatus(string? status)
    {
        if (string.IsNullOrWhiteSpace(status)) return Active;
        var value = status.Trim();
        if (value.Equals(Active, StringComparison.OrdinalIgnoreCase)) return Active;
        if (value.Equals(Inactive, StringComparison.OrdinalIgnoreCase)) return Inactive;
        return null;
    }

    private static string? Blank(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
