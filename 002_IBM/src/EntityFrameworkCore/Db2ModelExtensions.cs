using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Metadata;
using IBM.EntityFrameworkCore.Metadata;
using IBM.EntityFrameworkCore.Utilities;

namespace IBM.EntityFrameworkCore
{
    /// <summary>
    ///     Db2-specific extension methods for <see cref="IModel" />.
    /// </summary>
    public static class Db2ModelExtensions
    {
        /// <summary>
        ///     The default name given to a HiLo sequence if not is explicitly specified.
        /// </summary>
        public const string DefaultHiLoSequenceName = "EntityFrameworkHiLoSequence";

        /// <summary>
        ///     Returns the name that will be given to a HiLo sequence.
        /// </summary>
        /// <param name="model">The model to find the sequence name for.</param>
        /// <returns>The name of the sequence.</returns>
        public static string GetHiLoSequenceName(this IReadOnlyModel model) =>
            (string?)model["Db2:HiLoSequenceName"]
            ?? DefaultHiLoSequenceName;

        /// <summary>
        ///     Sets the name that will be given to a HiLo sequence.
        /// </summary>
        /// <param name="model">The model to set the sequence name for.</param>
        /// <param name="name">The value to set.</param>
        public static void SetHiLoSequenceName(this IMutableModel model, string? name)
        {
            // Null is allowed and means "remove". An empty string is rejected, so it can never be
            // stored as a sequence name.
            Check.NullButNotEmpty(name, nameof(name));

            // Passing null removes the annotation. GetHiLoSequenceName then falls back to
            // DefaultHiLoSequenceName.
            model.SetOrRemoveAnnotation("Db2:HiLoSequenceName", name);
        }

        /// <summary>
        ///     Sets the name that will be given to a HiLo sequence.
        /// </summary>
        /// <param name="model">The model to set the sequence name for.</param>
        /// <param name="name">The value to set.</param>
        /// <param name="fromDataAnnotation">Indicates whether the configuration was specified using a data annotation.</param>
        /// <returns>The configured value.</returns>
        public static string? SetHiLoSequenceName(this IConventionModel model, string? name, bool fromDataAnnotation = false)
        {
            // Same rule as the mutable overload: null clears the name, and an empty string is
            // refused.
            Check.NullButNotEmpty(name, nameof(name));

            // fromDataAnnotation chooses whether the entry is recorded as coming from a data
            // annotation or from a convention. GetHiLoSequenceNameConfigurationSource reports that
            // source back.
            model.SetOrRemoveAnnotation("Db2:HiLoSequenceName", name, fromDataAnnotation);

            return name;
        }

        /// <summary>
        ///     Gets the <see cref="ConfigurationSource" /> for the name of HiLo sequence.
        /// </summary>
        /// <param name="model">The model name to find the configuration source for.</param>
        /// <returns>The <see cref="ConfigurationSource" />.</returns>
        public static ConfigurationSource? GetHiLoSequenceNameConfigurationSource(this IConventionModel model)
            => model.FindAnnotation("Db2:HiLoSequenceName")?.GetConfigurationSource();

        /// <summary>
        ///     Returns the schema of a HiLo sequence.
        /// </summary>
        /// <param name="model">The model to find the sequence schema for.</param>
        /// <returns>The name of the sequence.</returns>
        public static string? GetHiLoSequenceSchema(this IReadOnlyModel model)
            => (string?)model["Db2:HiLoSequenceSchema"];

        /// <summary>
        ///     Sets the schema of a named HiLo sequence.
        /// </summary>
        /// <param name="model">The model to set the sequence schema for.</param>
        /// <param name="value">The value to set.</param>
        public static void SetHiLoSequenceSchema(this IMutableModel model, string? value)
        {
            // Null clears the schema. An empty string is refused.
            Check.NullButNotEmpty(value, nameof(value));

            // Removing this annotation makes GetHiLoSequenceSchema return null. Unlike the name,
            // the schema has no fallback here.
            model.SetOrRemoveAnnotation("Db2:HiLoSequenceSchema", value);
        }

        /// <summary>
        ///     Sets the schema of a named HiLo sequence.
        /// </summary>
        /// <param name="model">The model to set the sequence schema for.</param>
        /// <param name="value">The value to set.</param>
        /// <param name="fromDataAnnotation">Indicates whether the configuration was specified using a data annotation.</param>
        /// <returns>The configured value.</returns>
        public static string? SetHiLoSequenceSchema(this IConventionModel model, string? value, bool fromDataAnnotation = false)
        {
            // Same null-or-non-empty rule as the mutable overload.
            Check.NullButNotEmpty(value, nameof(value));

            model.SetOrRemoveAnnotation("Db2:HiLoSequenceSchema", value, fromDataAnnotation);

            return value;
        }

        /// <summary>
        ///     Gets the <see cref="ConfigurationSource" /> for the schema of HiLo sequence.
        /// </summary>
        /// <param name="model">The model schema to find the configuration source for.</param>
        /// <returns>The <see cref="ConfigurationSource" />.</returns>
        public static ConfigurationSource? GetHiLoSequenceSchemaConfigurationSource(this IConventionModel model)
            => model.FindAnnotation("Db2:HiLoSequenceSchema")?.GetConfigurationSource();

        /// <summary>
        ///     <para>
        ///         Gets the default seed to use for Db2 Identity columns in this model.
        ///     </para>
        /// </summary>
        /// <param name="model">The model to find the seed for.</param>
        /// <returns>The seed.</returns>
        public static long GetIdentitySeed(this IReadOnlyModel model)
        {
            // A RuntimeModel is rejected outright. This means callers never receive the fallback
            // of 1 in place of a seed that model cannot report.
            if (model is RuntimeModel)
            {
                throw new InvalidOperationException(CoreStrings.RuntimeModelMissingData);
            }

            var annotation = model.FindAnnotation("Db2:IdentitySeed");

            // The annotation may hold a boxed int or a boxed long. A boxed int cannot be unboxed
            // straight to long?, so it is matched and widened first; for example, a stored 5 (int)
            // comes back as 5L. A boxed long is cast directly. A missing annotation gives 1.
            return annotation?.Value is int intValue ? intValue : (long?)annotation?.Value ?? 1;
        }

        /// <summary>
        ///     Sets the default seed to use for Db2 Identity columns in this model.
        /// </summary>
        /// <param name="model">The model to set the seed for.</param>
        /// <param name="seed">The value to set.</param>
        public static void SetIdentitySeed(this IMutableModel model, long? seed)
            => model.SetOrRemoveAnnotation("Db2:IdentitySeed", seed);

        /// <summary>
        ///     Sets the default seed to use for Db2 Identity columns in this model.
        /// </summary>
        /// <param name="model">The model to set the seed for.</param>
        /// <param name="seed">The value to set.</param>
        /// <param name="fromDataAnnotation">Indicates whether the configuration was specified using a data annotation.</param>
        public static long? SetIdentitySeed(this IConventionModel model, long? seed, bool fromDataAnnotation = false)
        {
            // A null seed removes the annotation, so GetIdentitySeed falls back to 1.
            model.SetOrRemoveAnnotation("Db2:IdentitySeed", seed, fromDataAnnotation);

            return seed;
        }

        /// <summary>
        ///     Gets the <see cref="ConfigurationSource" /> for the default Db2 Identity seed for this model.
        /// </summary>
        /// <param name="model">The model to find the configuration source for.</param>
        /// <returns>The <see cref="ConfigurationSource" />.</returns>
        public static ConfigurationSource? GetIdentitySeedConfigurationSource(this IConventionModel model)
            => model.FindAnnotation("Db2:IdentitySeed")?.GetConfigurationSource();

        /// <summary>
        ///     <para>
        ///         Gets the default increment to use for Db2 Identity columns in this model.
        ///     </para>
        /// </summary>
        /// <param name="model">The model to find the increment for.</param>
        /// <returns>The increment.</returns>
        public static int GetIdentityIncrement(this IReadOnlyModel model)
        {
            // Rejected for a RuntimeModel for the same reason as the seed getter. Otherwise the
            // default of 1 would be returned with no sign that it was not the configured value.
            if (model is RuntimeModel)
            {
                throw new InvalidOperationException(CoreStrings.RuntimeModelMissingData);
            }

            // Only a boxed int is accepted here. Unlike the seed, a long stored under this key
            // would make the cast throw. A missing annotation gives 1.
            return (int?)model["Db2:IdentityIncrement"] ?? 1;
        }

        /// <summary>
        ///     Sets the default increment to use for Db2 Identity columns in this model.
        /// </summary>
        /// <param name="model">The model to set the increment for.</param>
        /// <param name="increment">The value to set.</param>
        public static void SetIdentityIncrement(this IMutableModel model, int? increment)
            => model.SetOrRemoveAnnotation("Db2:IdentityIncrement", increment);

        /// <summary>
        ///     Sets the default increment to use for Db2 Identity columns in this model.
        /// </summary>
        /// <param name="model">The model to set the increment for.</param>
        /// <param name="increment">The value to set.</param>
        /// <param name="fromDataAnnotation">Indicates whether the configuration was specified using a data annotation.</param>
        public static int? SetIdentityIncrement(this IConventionModel model, int? increment, bool fromDataAnnotation = false)
        {
            // A null increment removes the annotation, so GetIdentityIncrement falls back to 1.
            model.SetOrRemoveAnnotation("Db2:IdentityIncrement", increment, fromDataAnnotation);

            return increment;
        }

        /// <summary>
        ///     Gets the <see cref="ConfigurationSource" /> for the default Db2 Identity increment for this model.
        /// </summary>
        /// <param name="model">The model to find the configuration source for.</param>
        /// <returns>The <see cref="ConfigurationSource" />.</returns>
        public static ConfigurationSource? GetIdentityIncrementConfigurationSource(this IConventionModel model)
            => model.FindAnnotation("Db2:IdentityIncrement")?.GetConfigurationSource();

        /// <summary>
        ///     The value generation.
        /// </summary>
        /// <param name="model">The model strategy to find the configuration source for.</param>
        /// <returns>The value generation strategy.</returns>
        public static Db2ValueGenerationStrategy? GetValueGenerationStrategy(this IReadOnlyModel model)
            => (Db2ValueGenerationStrategy?)model["Db2:ValueGenerationStrategy"];

        /// <summary>
        ///     Sets the value generation.
        /// </summary>
        /// <param name="model">The model to set the value generation stratety for.</param>
        /// <param name="value">The value to set.</param>
        public static void SetValueGenerationStrategy(this IMutableModel model, Db2ValueGenerationStrategy? value)
            => model.SetOrRemoveAnnotation("Db2:ValueGenerationStrategy", value);

        /// <summary>
        ///     Sets the value generation.
        /// </summary>
        /// <param name="model">The model to model the value generation strategy for.</param>
        /// <param name="value">The value to set.</param>
        /// <param name="fromDataAnnotation">Indicates whether the configuration was specified using a data annotation.</param>
        /// <returns>The configured value.</returns>
        public static Db2ValueGenerationStrategy? SetValueGenerationStrategy(
            this IConventionModel model,
            Db2ValueGenerationStrategy? value,
            bool fromDataAnnotation = false)
        {
            // A null strategy removes the annotation. GetValueGenerationStrategy then returns
            // null, because there is no model-level default.
            model.SetOrRemoveAnnotation("Db2:ValueGenerationStrategy", value, fromDataAnnotation);

            return value;
        }

        /// <summary>
        ///     Gets the <see cref="ConfigurationSource" /> for the <see cref="Db2ValueGenerationStrategy" />.
        /// </summary>
        /// <param name="model">The model to find the configuration source for.</param>
        /// <returns>The <see cref="ConfigurationSource" />.</returns>
        public static ConfigurationSource? GetValueGenerationStrategyConfigurationSource([NotNull] this IConventionModel model)
            => model.FindAnnotation("Db2:ValueGenerationStrategy")?.GetConfigurationSource();
    }
}
