// Stand-in for the sign-in service (see BearerToken.cs): prints a bearer token.
// usage: dotnet run --project stubs/SignIn -- <appsettings.json> <userId> <tenantId> <companyId> <email>
using LanreRen.Stubs.SignIn;
using Microsoft.Extensions.Configuration;

if (args.Length != 5 || !Guid.TryParse(args[1], out var userId) || !Guid.TryParse(args[2], out var tenantId)
    || !Guid.TryParse(args[3], out var companyId))
{
    Console.Error.WriteLine("usage: SignIn <appsettings.json> <userId> <tenantId> <companyId> <email>");
    return 2;
}

var settings = new ConfigurationBuilder().AddJsonFile(Path.GetFullPath(args[0]), optional: false).Build();
Console.WriteLine(BearerToken.Create(settings.GetSection("Jwt"), userId, tenantId, companyId, args[4]));
return 0;
