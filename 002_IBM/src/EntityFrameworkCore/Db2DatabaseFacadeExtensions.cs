using IBM.EntityFrameworkCore.Infrastructure.Internal;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace IBM.EntityFrameworkCore
{
    //
    // Summary:
    //     Db2 specific extension methods for Microsoft.EntityFrameworkCore.Infrastructure.DatabaseFacade.
    public static class Db2DatabaseFacadeExtensions
    {
        //
        // Summary:
        //     A value indicating whether the database provider currently in use is the Db2
        //     provider.
        //
        // Parameters:
        //   database:
        //     The facade from Microsoft.EntityFrameworkCore.DbContext.Database.
        //
        // Returns:
        //     True if Db2 is being used; false otherwise.
        public static bool IsDb2(this DatabaseFacade database)
        {
            // Compares against the simple name of the assembly that holds Db2OptionsExtension. Any
            // other provider gives false, and renaming that assembly changes the result.
            return database.ProviderName == typeof(Db2OptionsExtension).Assembly.GetName().Name;
        }
    }

}
