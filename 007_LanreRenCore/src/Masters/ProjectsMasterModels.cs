/*
 * Defines the fixed role and status vocabularies for parties attached to a project, along with the
 * mutable record that links a party to a project with its contract terms. The Canonical methods
 * turn free-text input into these constants. The role predicates compare exactly, so they expect
 * values that are already canonical.
 */
using System;
using System.Linq;

namespace LanreRen.Core.Masters;

/// <summary>الأطراف المسموح إضافتها لمشروع. منفصلة عن CRM Party roles.</summary>
public static class ProjectPartyRoles
{
    public const string Customer = "Customer";
    public const string Subcontractor = "Subcontractor";
    public const string MaterialSupplier = "MaterialSupplier";
    public const string EquipmentSupplier = "EquipmentSupplier";
    public const string ServiceProvider = "ServiceProvider";
    public const string Consultant = "Consultant";

    public static readonly string[] All =
    {
        Customer, Subcontractor, MaterialSupplier, EquipmentSupplier, ServiceProvider, Consultant
    };

    /// <summary>
    /// Matches a known role ignoring case and surrounding spaces. Anything else, including null,
    /// empty and Supplier, resolves to MaterialSupplier because both branches of the fallback
    /// return it.
    /// </summary>
    public static string Canonical(string? role) =>
        All.FirstOrDefault(r => string.Equals(r, role?.Trim(), StringComparison.OrdinalIgnoreCase))
        ?? (string.Equals(role?.Trim(), "Supplier", StringComparison.OrdinalIgnoreCase)
            ? MaterialSupplier
            : MaterialSupplier);

    /// <summary>
    /// Every role except Customer counts as payable; the comparison is case sensitive, so a
    /// lowercase role returns false.
    /// </summary>
    public static bool IsPayable(string role) =>
        role == Subcontractor || role == MaterialSupplier || role == EquipmentSupplier
        || role == ServiceProvider || role == Consultant;

    /// <summary>
    /// Same as IsPayable but also excludes Subcontractor.
    /// </summary>
    public static bool IsSupplyOnly(string role) =>
        role == MaterialSupplier || role == EquipmentSupplier || role == ServiceProvider
        || role == Consultant;
}

public static class ProjectPartyStatuses
{
    public const string Active = "Active";
    public const string Suspended = "Suspended";
    public const string Closed = "Closed";

    /// <summary>
    /// Only Suspended and Closed are recognised, ignoring case and spaces; null, blank or unknown
    /// text falls back to Active.
    /// </summary>
    public static string Canonical(string? status) =>
        string.Equals(status?.Trim(), Suspended, StringComparison.OrdinalIgnoreCase) ? Suspended
        : string.Equals(status?.Trim(), Closed, StringComparison.OrdinalIgnoreCase) ? Closed
        : Active;
}

public sealed class ProjectParty
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public Guid ProjectId { get; set; }
    public Guid PartyId { get; set; }
    /// <summary>
    /// These defaults match the fallbacks of the Canonical methods above.
    /// </summary>
    public string Role { get; set; } = "MaterialSupplier";
    public string? TradeScope { get; set; }
    public string? ContractNumber { get; set; }
    public decimal ContractValue { get; set; }
    public decimal RetentionPercent { get; set; }
    public decimal AdvanceAmount { get; set; }
    public DateTimeOffset? StartDate { get; set; }
    public DateTimeOffset? EndDate { get; set; }
    public string Status { get; set; } = "Active";
    public string? Notes { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset UpdatedAt { get; set; }
}
