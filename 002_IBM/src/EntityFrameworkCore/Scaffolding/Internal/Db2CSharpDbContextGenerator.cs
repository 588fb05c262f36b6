/*
 * Declares a Db2 subclass of the C# DbContext scaffolding generator that adds no behaviour of its
 * own.
 */
using Microsoft.EntityFrameworkCore.Scaffolding;
using Microsoft.EntityFrameworkCore.Scaffolding.Internal;
using Microsoft.Extensions.DependencyInjection;

namespace IBM.EntityFrameworkCore.Scaffolding.Internal
{
    public class Db2CSharpDbContextGenerator : CSharpDbContextGenerator
    {
        public Db2CSharpDbContextGenerator()
        {
        }
    }
}
