namespace LanreRen.Core.Portal;

/// <summary>
/// One self-service login account bound to a master-data party (customer or
/// supplier).
/// </summary>
public sealed class PortalUser
{
	public Guid Id { get; set; }

	public Guid TenantId { get; set; }

	public Guid CompanyId { get; set; }

	public Guid? BranchId { get; set; }

	/// <summary>
	/// The master-data party this login acts for.
	/// </summary>
	public Guid PartyId { get; set; }

	public string Email { get; set; } = string.Empty;

	public string PasswordHash { get; set; } = string.Empty;

	/// <summary>
	/// Holds "Customer" unless set; nothing here restricts the value to the two party kinds.
	/// </summary>
	public string PortalType { get; set; } = "Customer";

	public bool IsActive { get; set; } = true;
}
