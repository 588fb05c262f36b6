/*
 * Registers the Db2 provider for Entity Framework Core in a dependency injection container by
 * adding its implementations for the relational service contracts. Several framework contracts are
 * mapped through factory lambdas onto Db2-specific interfaces that are registered in the
 * provider-specific block, so one registration serves both names. The migrations SQL generator is
 * chosen from a static platform flag read at registration time. The remaining relational and core
 * services are filled in last, and every registration uses try-add semantics, so existing entries
 * are left in place.
 */
using IBM.EntityFrameworkCore.Diagnostics.Internal;
using IBM.EntityFrameworkCore.Infrastructure.Internal;
using IBM.EntityFrameworkCore.Internal;
using IBM.EntityFrameworkCore.Metadata.Conventions;
using IBM.EntityFrameworkCore.Metadata.Internal;
using IBM.EntityFrameworkCore.Migrations;
using IBM.EntityFrameworkCore.Migrations.Internal;
using IBM.EntityFrameworkCore.Query.Sql.Internal;
using IBM.EntityFrameworkCore.Query.Internal;
using IBM.EntityFrameworkCore.Storage;
using IBM.EntityFrameworkCore.Storage.Internal;
using IBM.EntityFrameworkCore.Update.Internal;
using IBM.EntityFrameworkCore.ValueGeneration;
using IBM.EntityFrameworkCore.ValueGeneration.Internal;
using IBM.EntityFrameworkCore.Utilities;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata.Conventions.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Update;
using Microsoft.EntityFrameworkCore.ValueGeneration;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace IBM.Extensions.DependencyInjection
{
    /// <summary>
    /// Extension class called by the options extension or by the application to set up the
    /// provider's services.
    /// </summary>
    public static class Db2ServiceCollectionExtensions
    {
        //
        // Summary:
        //     Adds the services required by the Db2 database provider for Entity Framework
        //     to an Microsoft.Extensions.DependencyInjection.IServiceCollection. You use this
        //     method when using dependency injection in your application, such as with ASP.NET.
        //     For more information on setting up dependency injection, see http://go.microsoft.com/fwlink/?LinkId=526890.
        //
        // Parameters:
        //   serviceCollection:
        //     The Microsoft.Extensions.DependencyInjection.IServiceCollection to add services
        //     to.
        //
        // Returns:
        //     The same service collection so that multiple calls can be chained.
        public static IServiceCollection AddEntityFrameworkDb2([NotNull] this IServiceCollection serviceCollection)
        {
            // Rejects a null collection before any builder is created, so nothing is partly
            // registered.
            Check.NotNull(serviceCollection, "serviceCollection");
            // The lambda registrations for the value generator cache, update SQL generator,
            // relational connection and singleton options resolve the Db2 interfaces at run time,
            // so they only work because those interfaces are registered in the provider-specific
            // block below.
            EntityFrameworkServicesBuilder builder = new EntityFrameworkRelationalServicesBuilder(serviceCollection)
                .TryAdd<LoggingDefinitions, Db2LoggingDefinitions>()
                .TryAdd<IDatabaseProvider, DatabaseProvider<Db2OptionsExtension>>()
                .TryAdd<IValueGeneratorCache>((IServiceProvider p) => p.GetService<IDb2ValueGeneratorCache>())
                .TryAdd<IRelationalTypeMappingSource, Db2TypeMapper>()
                .TryAdd<ISqlGenerationHelper, Db2SqlGenerationHelper>()
                .TryAdd<IRelationalAnnotationProvider, Db2AnnotationProvider>()
                .TryAdd<IMigrationsAnnotationProvider, Db2MigrationsAnnotationProvider>()
                .TryAdd<IProviderConventionSetBuilder, Db2ConventionSetBuilder>()
                .TryAdd<IUpdateSqlGenerator>((IServiceProvider p) => p.GetService<IDb2UpdateSqlGenerator>())
                .TryAdd<IModificationCommandBatchFactory, Db2ModificationCommandBatchFactory>()
                .TryAdd<IValueGeneratorSelector, Db2ValueGeneratorSelector>()
                .TryAdd<IRelationalConnection>((IServiceProvider p) => p.GetService<IDb2SqlConnection>())
                .TryAdd<IRelationalDatabaseCreator, Db2DatabaseCreator>()
                .TryAdd<IHistoryRepository, Db2HistoryRepository>()
                .TryAdd<ICompiledQueryCacheKeyGenerator, Db2CompiledQueryCacheKeyGenerator>()
                .TryAdd<IQueryCompilationContextFactory, Db2QueryCompilationContextFactory>()
                .TryAdd<IMemberTranslatorProvider, Db2CompositeMemberTranslator>()
                .TryAdd<IMethodCallTranslatorProvider, Db2CompositeMethodCallTranslator>()
                .TryAdd<IAggregateMethodCallTranslatorProvider, Db2AggregateMethodCallTranslatorProvider>()
                .TryAdd<IQuerySqlGeneratorFactory, Db2QuerySqlGeneratorFactory>()
                .TryAdd<ISingletonOptions, IDb2Options>((IServiceProvider p) => p.GetService<IDb2Options>())
                .TryAdd<IQueryTranslationPostprocessorFactory, Db2QueryTranslationPostprocessorFactory>()
                .TryAdd<IRelationalSqlTranslatingExpressionVisitorFactory, Db2SqlTranslatingExpressionVisitorFactory>()
                .TryAdd<IRelationalCommandBuilderFactory, Db2RelationalCommandBuilderFactory>()
                .TryAdd<IRelationalParameterBasedSqlProcessorFactory, Db2ParameterBasedSqlProcessorFactory>()
                .TryAdd<IBatchExecutor, Db2BatchExecutor>()
                .TryAddProviderSpecificServices(delegate (ServiceCollectionMap b)
                {
                    // The singletons are shared by every context using this service provider,
                    // while the connection is scoped, so each scope, and the relational connection
                    // forwarded to it, gets its own instance.
                    b.TryAddSingleton<IDb2ValueGeneratorCache, Db2ValueGeneratorCache>()
                   .TryAddSingleton<IDb2Options, Db2Options>()
                    .TryAddSingleton<IDb2UpdateSqlGenerator, Db2UpdateSqlGenerator>()
                  .TryAddSingleton<IDb2SequenceValueGeneratorFactory, Db2SequenceValueGeneratorFactory>()
                  .TryAddScoped<IDb2SqlConnection, Db2SqlConnection>();

                });
            // The flag is read once, here, so its value at registration decides which generator
            // this collection keeps; changing it afterwards does not affect the registrations
            // already made.
            if (Db2GetConnInfo.m_bOS390)
            {
                // On this platform the migration command executor is also replaced, in addition to
                // the SQL generator.
                builder.TryAdd<IMigrationsSqlGenerator, Db2MigrationsSqlGeneratorForZos>()
                      .TryAdd<IMigrationCommandExecutor, Db2MigrationCommandExecutor>();
            }
            else
            {
                // Other platforms keep the migration command executor that the core relational
                // services add.
                builder.TryAdd<IMigrationsSqlGenerator, Db2MigrationsSqlGenerator>();
            }

            // Must come after the provider registrations, because try-add skips contracts already
            // registered, letting the Db2 implementations take precedence over the defaults.
            builder.TryAddCoreServices();
            // Returns the collection itself rather than the builder so that calls can be chained.
            return serviceCollection;
        }
    }

}
