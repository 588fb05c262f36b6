/*
 * Builds the seller identity for ETA documents by merging a company record with module settings,
 * and fills placeholders where company address fields are null.
 */
using LanreRen.Core.Tenancy;

namespace LanreRen.Core.EInvoice.Eta;

/// <summary>بيانات منشأة ETA من سجل Company في النظام.</summary>
public sealed class EtaCompanyProfile
{
    public static EtaCompanyProfile From(Company company, EtaModuleSettings settings) => new()
    {
        Rin = (settings.ForceCompanyTaxId && !string.IsNullOrWhiteSpace(settings.CompanyTaxIdOverride)
            ? settings.CompanyTaxIdOverride.Trim()
            : (company.TaxId ?? "").Trim()),
        TradeName = string.IsNullOrWhiteSpace(company.LocalName) ? company.Name : company.LocalName,
        BranchCode = settings.BranchCode,
        ActivityCode = settings.ActivityCode,
        PosSerial = settings.PosSerial,
        Governate = settings.Governate,
        RegionCity = settings.RegionCity,
        Street = company.Street ?? company.AddressLine ?? "—",
        BuildingNumber = company.BuildingNo ?? "1",
        PostalCode = company.PostalCode ?? "1511",
        SyndicateLicenseNumber = settings.SyndicateLicenseNumber
    };

    /// <summary>
    /// These defaults apply only to instances built directly; From assigns every property and
    /// copies settings values even when they are empty.
    /// </summary>
    public string Rin { get; init; } = "";
    public string TradeName { get; init; } = "";
    public string BranchCode { get; init; } = "0";
    public string ActivityCode { get; init; } = "4741";
    public string PosSerial { get; init; } = "";
    public string Governate { get; init; } = "القاهرة";
    public string RegionCity { get; init; } = "المعادي";
    public string Street { get; init; } = "";
    public string BuildingNumber { get; init; } = "1";
    public string PostalCode { get; init; } = "1511";
    public string SyndicateLicenseNumber { get; init; } = "1000056";
}
