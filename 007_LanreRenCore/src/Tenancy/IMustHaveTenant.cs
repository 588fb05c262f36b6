namespace LanreRen.Core.Tenancy;

/// <summary>A row owned by one tenant; the DbContext filters such rows by TenantId.</summary>
public interface IMustHaveTenant
{
    Guid TenantId { get; }
}
