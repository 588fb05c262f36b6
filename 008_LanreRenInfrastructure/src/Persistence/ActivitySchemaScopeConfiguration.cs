/*
 * Reads the activity schema scope from the Hosting configuration section and hands its
 * ActivitySchemaScope and FocusedActivityCode values, which may be null, to
 * ActivitySchemaScopeRules.Parse.
 */
using Microsoft.Extensions.Configuration;
using LanreRen.Core.Data;
namespace LanreRen.Infrastructure.Persistence
{
    public static class ActivitySchemaScopeConfiguration
    {
        public static ActivitySchemaScopeRules.Scope FromConfiguration(IConfiguration configuration)
        {
            return ParseSection(configuration.GetSection("Hosting"));
        }
        public static ActivitySchemaScopeRules.Scope ParseSection(IConfigurationSection hosting)
        {
            return ActivitySchemaScopeRules.Parse(hosting["ActivitySchemaScope"], hosting["FocusedActivityCode"]);
        }
    }
}
