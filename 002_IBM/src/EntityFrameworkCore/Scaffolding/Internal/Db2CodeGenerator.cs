/*
 * Builds the code fragment that scaffolded DbContexts use to configure Db2. The UseDb2 overload is
 * looked up once by reflection, and each generation call pairs it with the connection string.
 */
using System;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.EntityFrameworkCore.Scaffolding;
using IBM.EntityFrameworkCore.Infrastructure;

namespace IBM.EntityFrameworkCore.Scaffolding.Internal
{
    public class Db2CodeGenerator : ProviderCodeGenerator
    {
        public Db2CodeGenerator(ProviderCodeGeneratorDependencies dependencies)
            : base(dependencies)
        {
        }

        /// <summary>
        /// Matching on the exact parameter list selects the overload that takes a builder, a string
        /// and an options callback.
        /// </summary>
        private static readonly MethodInfo UseDb2MethodInfo = typeof(Db2DbContextOptionsExtensions)
            .GetRuntimeMethod(nameof(Db2DbContextOptionsExtensions.UseDb2),
                new[] { typeof(DbContextOptionsBuilder), typeof(string), typeof(Action<Db2DbContextOptionsBuilder>) });

        public override MethodCallCodeFragment GenerateUseProvider(
            string connectionString,
            MethodCallCodeFragment providerOptions)
        {
            // Without provider options, only the connection string is passed. Otherwise the
            // options are wrapped as a closure with parameter x, which fills the callback
            // argument.
            return new MethodCallCodeFragment(
                UseDb2MethodInfo,
                providerOptions == null
                    ? new object[] { connectionString }
                    : new object[] { connectionString, new NestedClosureCodeFragment("x", providerOptions) });
        }
    }
}
