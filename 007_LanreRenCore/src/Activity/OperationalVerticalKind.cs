namespace LanreRen.Core.Activity;

/// <summary>
/// Strongest module family implied by a blueprint — drives which focused capability
/// set runs (e.g. pharma wholesale chain vs. retail pharmacy vs. laboratory).
/// Derived from the blueprint's module list; not stored.
/// </summary>
public enum OperationalVerticalKind
{
    /// <summary>
    /// None is the default when a blueprint's modules imply no module family.
    /// </summary>
    None,
    Pos,
    Bakery,
    PharmaWholesale,
    Laboratory,
    RetailPharmacy,
    Health,
    Automotive,
    Project,
    Commerce,
    AccountingFirm,
    Services,
    Hospitality,
    RealEstateMarketing,
    RealEstate,
    FinanceSuite,
}
