/*
 * Defines the party record used for customers, suppliers and other counterparties, together with
 * the profile rules that normalize it. Normalize canonicalizes kind, status and currency, derives
 * an individual's name and clears credit for non-customers. It then calls Validate, which checks
 * the required fields, trims the optional sales fields and finally defers to the activity window
 * check on the active dates.
 */
using LanreRen.BuildingBlocks;
using LanreRen.Core.Activity;
using LanreRen.Core.Masters;

namespace LanreRen.Core.Crm;

public sealed class Party : IOperatingActivityScoped
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Kind { get; set; } = PartyKinds.Organization;
    public string Name { get; set; } = string.Empty;
    public string Status { get; set; } = AccountStatus.Active;
    public string Currency { get; set; } = "EGP";
    public string? LocalName { get; set; }
    public string? ShortName { get; set; }
    public string? GivenName { get; set; }
    public string? FamilyName { get; set; }
    public DateTimeOffset? ActiveFrom { get; set; }
    public DateTimeOffset? ActiveTo { get; set; }
    public string? PriceListCode { get; set; }
    public string? SalesPerson { get; set; }
    public string? TerritoryCode { get; set; }
    public string? CustomerGroup { get; set; }
    public string? Segment { get; set; }
    public string? TaxId { get; set; }
    public bool IsCustomer { get; set; }
    public bool IsSupplier { get; set; }
    /// <summary>
    /// A payee (for example an employee) may receive payment vouchers without being a supplier.
    /// </summary>
    public bool IsPayee { get; set; }
    public bool IsSubcontractor { get; set; }
    public string? Email { get; set; }
    public string? Phone { get; set; }
    public string? Mobile { get; set; }
    public string? Website { get; set; }
    public string? PaymentTerms { get; set; }
    public decimal CreditLimit { get; set; }
    public string? ReceivableAccountCode { get; set; }
    public string? PayableAccountCode { get; set; }
    public string? Notes { get; set; }
    public string? ActivityCode { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset UpdatedAt { get; set; }
}

public static class PartyProfile
{
    public static Result Normalize(Party party)
    {
        // Only a case-insensitive match to Individual keeps that kind; any other value, null
        // included, becomes Organization. Status follows the same rule with Inactive.
        party.Kind = string.Equals(party.Kind, PartyKinds.Individual, StringComparison.OrdinalIgnoreCase)
            ? PartyKinds.Individual
            : PartyKinds.Organization;
        party.Status = string.Equals(party.Status, AccountStatus.Inactive, StringComparison.OrdinalIgnoreCase)
            ? AccountStatus.Inactive
            : AccountStatus.Active;
        if (string.IsNullOrWhiteSpace(party.Currency))
        {
            party.Currency = "EGP";
        }

        if (party.Kind == PartyKinds.Individual)
        {
            // If both name parts are blank, Name is left as it was. With only a given name set,
            // the trim removes the trailing space.
            var full = $"{party.GivenName} {party.FamilyName}".Trim();
            if (!string.IsNullOrWhiteSpace(full))
            {
                party.Name = full;
            }
        }

        // Credit limit applies only to customers, so any other party is reset to zero before
        // validation.
        if (!party.IsCustomer)
        {
            party.CreditLimit = 0;
        }

        return Validate(party);
    }

    public static Result Validate(Party party)
    {
        if (string.IsNullOrWhiteSpace(party.Name))
        {
            return Result.Fail("VALIDATION", "Party name is required.");
        }

        // A party flagged only as payee or subcontractor fails here; the customer or supplier flag
        // is required.
        if (!party.IsCustomer && !party.IsSupplier)
        {
            return Result.Fail("VALIDATION", "Party must be a customer and/or a supplier.");
        }

        if (party.CreditLimit < 0)
        {
            return Result.Fail("VALIDATION", "Credit limit cannot be negative.");
        }

        // These trims run only after the earlier checks pass, so a failing party keeps its
        // untrimmed sales fields.
        party.PriceListCode = string.IsNullOrWhiteSpace(party.PriceListCode) ? null : party.PriceListCode.Trim();
        party.SalesPerson = string.IsNullOrWhiteSpace(party.SalesPerson) ? null : party.SalesPerson.Trim();
        party.TerritoryCode = string.IsNullOrWhiteSpace(party.TerritoryCode) ? null : party.TerritoryCode.Trim();
        party.CustomerGroup = string.IsNullOrWhiteSpace(party.CustomerGroup) ? null : party.CustomerGroup.Trim();
        party.Segment = string.IsNullOrWhiteSpace(party.Segment) ? null : party.Segment.Trim();

        // The final result comes from the activity window check on ActiveFrom and ActiveTo.
        return ActivityWindow.Validate(party.ActiveFrom, party.ActiveTo);
    }
}
