/*
 * Keeps a party's address and contact entries consistent. The normalize methods trim and
 * canonicalize one entry in place, then check its required fields; the entry stays mutated even
 * when the check fails. The Apply methods keep a single default address per kind and a single
 * primary contact within the list the caller passes.
 */
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Crm;

public sealed class PartyAddress
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid PartyId { get; set; }
    public string Kind { get; set; } = AddressKind.Billing;
    public string Line1 { get; set; } = string.Empty;
    public string? Line2 { get; set; }
    public string City { get; set; } = string.Empty;
    public string? Region { get; set; }
    public string? PostalCode { get; set; }
    public string CountryCode { get; set; } = "EG";
    public bool IsDefault { get; set; }
}

public sealed class PartyContactPerson
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid PartyId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Title { get; set; }
    public string? Department { get; set; }
    public string? Email { get; set; }
    public string? Phone { get; set; }
    public string? Mobile { get; set; }
    public bool IsPrimary { get; set; }
}

public static class PartyDirectory
{
    /// <summary>
    /// Lists the three kinds that NormalizeAddress keeps; any other kind is turned into Billing.
    /// </summary>
    public static readonly string[] AddressKinds =
    {
        AddressKind.Billing,
        AddressKind.Shipping,
        AddressKind.Other
    };

    public static Result NormalizeAddress(PartyAddress address)
    {
        // The switch compares exactly, so a value that differs from a constant only in case
        // becomes Billing.
        address.Kind = address.Kind switch
        {
            AddressKind.Shipping => AddressKind.Shipping,
            AddressKind.Other => AddressKind.Other,
            _ => AddressKind.Billing
        };
        // Line1 and City must be non-null because they are trimmed unconditionally.
        address.Line1 = address.Line1.Trim();
        address.Line2 = string.IsNullOrWhiteSpace(address.Line2) ? null : address.Line2.Trim();
        address.City = address.City.Trim();
        address.Region = string.IsNullOrWhiteSpace(address.Region) ? null : address.Region.Trim();
        address.PostalCode = string.IsNullOrWhiteSpace(address.PostalCode) ? null : address.PostalCode.Trim();
        address.CountryCode = string.IsNullOrWhiteSpace(address.CountryCode) ? "EG" : address.CountryCode.Trim().ToUpperInvariant();

        if (string.IsNullOrWhiteSpace(address.Line1) || string.IsNullOrWhiteSpace(address.City))
        {
            return Result.Fail("VALIDATION", "Address line and city are required.");
        }

        // The check runs after defaulting to EG and upper-casing. For example, " de " becomes "DE"
        // and passes, while "X" fails.
        if (address.CountryCode.Length is < 2 or > 8)
        {
            return Result.Fail("VALIDATION", "Country code must be a locale code, not a legal rule.");
        }

        return Result.Ok();
    }

    public static Result NormalizeContact(PartyContactPerson contact)
    {
        contact.Name = contact.Name.Trim();
        contact.Title = string.IsNullOrWhiteSpace(contact.Title) ? null : contact.Title.Trim();
        contact.Department = string.IsNullOrWhiteSpace(contact.Department) ? null : contact.Department.Trim();
        contact.Email = string.IsNullOrWhiteSpace(contact.Email) ? null : contact.Email.Trim();
        contact.Phone = string.IsNullOrWhiteSpace(contact.Phone) ? null : contact.Phone.Trim();
        contact.Mobile = string.IsNullOrWhiteSpace(contact.Mobile) ? null : contact.Mobile.Trim();

        if (string.IsNullOrWhiteSpace(contact.Name))
        {
            return Result.Fail("VALIDATION", "Contact name is required.");
        }

        // At least one contact channel must remain after blanks become null; whitespace-only
        // values count as missing.
        return contact.Email is null && contact.Phone is null && contact.Mobile is null
            ? Result.Fail("VALIDATION", "Contact requires email, phone, or mobile.")
            : Result.Ok();
    }

    /// <summary>
    /// No party filter is applied, so the caller must pass only one party's addresses. Other
    /// entries of the same kind lose their default flag, the current entry is skipped by Id, and a
    /// non-default current entry changes nothing. Kinds are compared exactly, so normalize the
    /// addresses first.
    /// </summary>
    public static void ApplyDefaultAddress(IReadOnlyList<PartyAddress> siblings, PartyAddress current)
    {
        if (!current.IsDefault)
        {
            return;
        }

        foreach (var other in siblings.Where(a => a.Kind == current.Kind && a.Id != current.Id))
        {
            other.IsDefault = false;
        }
    }

    public static void ApplyPrimaryContact(IReadOnlyList<PartyContactPerson> siblings, PartyContactPerson current)
    {
        if (!current.IsPrimary)
        {
            return;
        }

        // Unlike addresses, the primary flag is unique across every contact passed in, whatever
        // their department or title.
        foreach (var other in siblings.Where(c => c.Id != current.Id))
        {
            other.IsPrimary = false;
        }
    }
}
