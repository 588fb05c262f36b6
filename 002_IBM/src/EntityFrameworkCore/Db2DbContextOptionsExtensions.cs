using System;
using System.Data.Common;
using IBM.Data.Db2;
using IBM.EntityFrameworkCore.Diagnostics.Internal;
using IBM.EntityFrameworkCore.Infrastructure;
using IBM.EntityFrameworkCore.Infrastructure.Internal;
using IBM.EntityFrameworkCore.Storage.Internal;
using IBM.EntityFrameworkCore.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace IBM.EntityFrameworkCore
{
    //
    // Summary:
    //     Db2 specific extension methods for Microsoft.EntityFrameworkCore.DbContextOptions.
    public static class Db2DbContextOptionsExtensions
    {
        /// <summary>
        /// Registers the provider without a connection or connection string. An extension already
        /// present is reused, so settings from an earlier UseDb2 call are kept.
        /// </summary>
        public static DbContextOptionsBuilder UseDb2(this DbContextOptionsBuilder optionsBuilder, Action<Db2DbContextOptionsBuilder> sqlServerOptionsAction = null)
        {
            // The extension must be added back to the builder, or the options never see it.
            Db2OptionsExtension Db2OptionsExtension = GetOrCreateExtension(optionsBuilder);
            ((IDbContextOptionsBuilderInfrastructure)optionsBuilder).AddOrUpdateExtension<Db2OptionsExtension>(Db2OptionsExtension);
            // Sets the conflicting value generation strategies event to throw, unless the
            // application already chose a behavior for it.
            ConfigureWarnings(optionsBuilder);
            // The action runs after the extension is registered, so the options it sets build on
            // that extension.
            if (sqlServerOptionsAction != null)
            {
                sqlServerOptionsAction(new Db2DbContextOptionsBuilder(optionsBuilder));
            }

            return optionsBuilder;
        }

        //
        // Summary:
        //     Configures the context to connect to a Db2 database, but without
        //     initially setting any Microsoft.EntityFrameworkCore.Storage.RelationalConnection
        //     being used.
        //
        // Parameters:
        //   optionsBuilder:
        //     The builder being used to construct the options for the context.
        //
        //   db2OptionsAction:
        //     An optional action to configure Db2 specific options for the
        //     context.
        //
        // Type parameters:
        //   TContext:
        //     The type of context to be configured.
        //
        // Returns:
        //     An builder to configure the provider specific options.
        public static DbContextOptionsBuilder<TContext> UseDb2<TContext>([NotNull] this DbContextOptionsBuilder<TContext> optionsBuilder, [CanBeNull] Action<Db2DbContextOptionsBuilder> db2OptionsAction = null) where TContext : DbContext
        {
            // Goes through object because the generic and non-generic builders have no direct
            // conversion. The non-generic overload returns the instance it received.
            return (DbContextOptionsBuilder<TContext>)(object)((DbContextOptionsBuilder)optionsBuilder).UseDb2(db2OptionsAction);
        }


        //
        // Summary:
        //     Configures the context to connect to a Db2 database.
        //
        // Parameters:
        //   optionsBuilder:
        //     The builder being used to construct the options for the context.
        //
        //   connectionString:
        //     The connection string of the database to connect to.
        //
        //   Db2OptionsAction:
        //     An optional action to configure Db2 specific options for the
        //     context.
        //
        // Returns:
        //     An builder to configure the provider specific options.
        public static DbContextOptionsBuilder UseDb2(this DbContextOptionsBuilder optionsBuilder, string connectionString, Action<Db2DbContextOptionsBuilder> Db2OptionsAction)
        {
            // Null or empty strings throw here, before ToLowerInvariant would fail on null.
            Check.NotEmpty(connectionString, "connectionString");
            // The keyword is matched without regard to case by lower-casing the whole string. When
            // present, the string passes through ParseConnectionString with that keyword before it
            // is stored; otherwise it is stored as given.
            Db2OptionsExtension Db2OptionsExtension = ((connectionString.ToLowerInvariant().Contains(DB2ConnectionString.LowerCaseKEYWORDS.EnableEFCaseSensitivity))
            ? (Db2OptionsExtension)GetOrCreateExtension(optionsBuilder).WithConnectionString(Db2GetConnInfo.ParseConnectionString(connectionString, DB2ConnectionString.LowerCaseKEYWORDS.EnableEFCaseSensitivity))
            : (Db2OptionsExtension)GetOrCreateExtension(optionsBuilder).WithConnectionString(connectionString));

            ((IDbContextOptionsBuilderInfrastructure)optionsBuilder).AddOrUpdateExtension<Db2OptionsExtension>(Db2OptionsExtension);
            // The action runs after the connection string is stored, so its settings apply on top
            // of it.
            if (Db2OptionsAction != null)
            {
                Db2OptionsAction.Invoke(new Db2DbContextOptionsBuilder(optionsBuilder));
            }

            return optionsBuilder;
        }

        //
        // Summary:
        //     Configures the context to connect to a Db2 database.
        //
        // Parameters:
        //   optionsBuilder:
        //     The builder being used to construct the options for the context.
        //
        //   connection:
        //     An existing System.Data.Common.DbConnection to be used.
        //
        //   Db2OptionsAction:
        //     An optional action to configure Db2 specific options for the
        //     context.
        //
        // Returns:
        //     An builder to configure the provider specific options.
        public static DbContextOptionsBuilder UseDb2(this DbContextOptionsBuilder optionsBuilder, DbConnection connection, Action<Db2DbContextOptionsBuilder> Db2OptionsAction)
        {
            // A null connection throws before the options are changed.
            Check.NotNull(connection, "connection");
            // The connection is stored on the extension, and the result must be added back to the
            // builder to take effect.
            Db2OptionsExtension Db2OptionsExtension = (Db2OptionsExtension)GetOrCreateExtension(optionsBuilder).WithConnection(connection);
            ((IDbContextOptionsBuilderInfrastructure)optionsBuilder).AddOrUpdateExtension<Db2OptionsExtension>(Db2OptionsExtension);
            if (Db2OptionsAction != null)
            {
                Db2OptionsAction.Invoke(new Db2DbContextOptionsBuilder(optionsBuilder));
            }

            return optionsBuilder;
        }

        //
        // Summary:
        //     Configures the context to connect to a Db2 database.
        //
        // Parameters:
        //   optionsBuilder:
        //     The builder being used to construct the options for the context.
        //
        //   connectionString:
        //     The connection string of the database to connect to.
        //
        //   Db2OptionsAction:
        //     An optional action to configure Db2 specific options for the
        //     context.
        //
        // Type parameters:
        //   TContext:
        //     The type of context to be configured.
        //
        // Returns:
        //     An builder to configure the provider specific options.
        public static DbContextOptionsBuilder<TContext> UseDb2<TContext>(this DbContextOptionsBuilder<TContext> optionsBuilder, string connectionString, Action<Db2DbContextOptionsBuilder> Db2OptionsAction) where TContext : DbContext
        {
            // The non-generic overload returns the same builder, which makes the cast through
            // object valid.
            return (DbContextOptionsBuilder<TContext>)(object)((DbContextOptionsBuilder)optionsBuilder).UseDb2(connectionString, Db2OptionsAction);
        }

        //
        // Summary:
        //     Configures the context to connect to a Db2 database.
        //
        // Parameters:
        //   optionsBuilder:
        //     The builder being used to construct the options for the context.
        //
        //   connection:
        //     An existing System.Data.Common.DbConnection to be used.
        //
        //   Db2OptionsAction:
        //     An optional action to configure Db2 specific options for the
        //     context.
        //
        // Type parameters:
        //   TContext:
        //     The type of context to be configured.
        //
        // Returns:
        //     An builder to configure the provider specific options.
        public static DbContextOptionsBuilder<TContext> UseDb2<TContext>(this DbContextOptionsBuilder<TContext> optionsBuilder, DbConnection connection, Action<Db2DbContextOptionsBuilder> Db2OptionsAction) where TContext : DbContext
        {
            // Same cast as the other generic overloads; the builder is returned unchanged.
            return (DbContextOptionsBuilder<TContext>)(object)((DbContextOptionsBuilder)optionsBuilder).UseDb2(connection, Db2OptionsAction);
        }

        /// <summary>
        /// Repeated UseDb2 calls see the existing extension and keep its settings. A new, empty
        /// extension is returned only when none exists yet.
        /// </summary>
        private static Db2OptionsExtension GetOrCreateExtension(DbContextOptionsBuilder optionsBuilder)
        {
            return optionsBuilder.Options.FindExtension<Db2OptionsExtension>() ?? new Db2OptionsExtension();
        }

        /// <summary>
        /// Builds the core warning configuration that every Db2 context started through the
        /// overload without a connection receives.
        /// </summary>
        private static void ConfigureWarnings(DbContextOptionsBuilder optionsBuilder)
        {
            // The core extension may not be registered yet; a new one then supplies the default
            // warning settings.
            CoreOptionsExtension coreOptionsExtension = optionsBuilder.Options.FindExtension<CoreOptionsExtension>() ?? new CoreOptionsExtension();
            // Relational default warnings are applied first. TryWithExplicit then sets Throw only
            // when the application has not already configured this event explicitly.
            coreOptionsExtension = RelationalOptionsExtension.WithDefaultWarningConfiguration(coreOptionsExtension).WithWarningsConfiguration(coreOptionsExtension.WarningsConfiguration.TryWithExplicit(Db2EventId.ConflictingValueGenerationStrategiesWarning, WarningBehavior.Throw));
            ((IDbContextOptionsBuilderInfrastructure)optionsBuilder).AddOrUpdateExtension<CoreOptionsExtension>(coreOptionsExtension);
        }
    }

}
