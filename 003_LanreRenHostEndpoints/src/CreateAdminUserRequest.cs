namespace LanreRen.Host.Endpoints;

/// <summary>
/// Body of the admin console's add-user call; the password arrives in clear and is hashed before storage.
/// </summary>
public sealed record CreateAdminUserRequest(string Email, string DisplayName, string Password);
