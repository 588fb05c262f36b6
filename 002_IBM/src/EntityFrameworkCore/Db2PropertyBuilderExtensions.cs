using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using IBM.EntityFrameworkCore.Metadata;
using IBM.EntityFrameworkCore.Utilities;

namespace IBM.EntityFrameworkCore;

/// <summary>
///     <para>
///         Db2-specific extension methods for <see cref="PropertyBuilder" />.
///     </para>
/// </summary>
public static class Db2PropertyBuilderExtensions
{
    /// <summary>
    /// Explicitly configures a property to use a named HiLo sequence to generate values. A new sequence will be added if no existing
    /// sequence with the given name can be found. Multiple properties can share the same named sequence.
    /// </summary>
    /// <param name="propertyBuilder">The builder for the property being configured.</param>
    /// <param name="name">The name of the sequence. If <see langword="null" />, then the default sequence name (EntityFrameworkHiLoSequence) will be used.</param>
    /// <param name="schema">The schema of the sequence. If <see langword="null" />, then the default model schema is used.</param>
    /// <returns>A builder to further configure the property.</returns>
    public static PropertyBuilder ForDb2UseSequenceHiLo(
        this PropertyBuilder propertyBuilder,
        string? name = null,
        string? schema = null)
    {
        Check.NotNull(propertyBuilder, nameof(propertyBuilder));
        // Null selects the default name. An empty string is rejected.
        Check.NullButNotEmpty(name, nameof(name));
        // Null selects the default schema. An empty string is rejected.
        Check.NullButNotEmpty(schema, nameof(schema));

        var property = propertyBuilder.Metadata;
        // The default is applied only after validation. An empty name is still rejected, while
        // null maps to DefaultHiLoSequenceName.
        name ??= Db2ModelExtensions.DefaultHiLoSequenceName;

        var model = property.DeclaringEntityType.Model;

        // A null schema is passed through as is. Lookup and creation therefore both use the
        // model's default schema, and every property naming the same sequence reuses the one found
        // here.
        var sequence = model.FindSequence(name, schema);
        if (sequence == null)
        {
            sequence = model.AddSequence(name, schema);
            // The increment is set only on a sequence created here. A sequence that already exists
            // keeps its own IncrementBy, even when other properties share it. With 10, each value
            // drawn from the sequence covers a block of 10 keys.
            sequence.IncrementBy = 10;
        }

        // Switching to HiLo clears any identity seed and increment left on the property. This
        // keeps a previous UseDb2IdentityColumn call from leaving stale identity settings behind.
        Db2PropertyExtensions.SetValueGenerationStrategy(property, Db2ValueGenerationStrategy.SequenceHiLo);
        Db2PropertyExtensions.SetHiLoSequenceName(property, name);
        Db2PropertyExtensions.SetHiLoSequenceSchema(property, schema);
        Db2PropertyExtensions.SetIdentitySeed(property, null);
        Db2PropertyExtensions.SetIdentityIncrement(property, null);

        return propertyBuilder;
    }

    /// <summary>
    /// Equivalent to <see cref="ForDb2UseSequenceHiLo(PropertyBuilder,string,string)" /> but
    /// with a generic <see cref="PropertyBuilder{TProperty}" />.
    /// </summary>
    /// <typeparam name="TProperty">The type of the property being configured.</typeparam>
    /// <param name="propertyBuilder">The builder for the property being configured.</param>
    /// <param name="name">The name of the sequence. If <see langword="null" />, then the default sequence name (EntityFrameworkHiLoSequence) will be used.</param>
    /// <param name="schema">The schema of the sequence. If <see langword="null" />, then the default model schema is used.</param>
    /// <returns>A builder to further configure the property.</returns>
    public static PropertyBuilder<TProperty> ForDb2UseSequenceHiLo<TProperty>(
        this PropertyBuilder<TProperty> propertyBuilder,
        string? name = null,
        string? schema = null)
        => (PropertyBuilder<TProperty>)ForDb2UseSequenceHiLo((PropertyBuilder)propertyBuilder, name, schema);

    /// <summary>
    /// Configures the property to use a Db2 IDENTITY column.
    /// </summary>
    /// <param name="propertyBuilder">The builder for the property being configured.</param>
    /// <param name="seed">The number to be used for the first value generated and inserted into the database.</param>
    /// <param name="increment">The number to increment by for each subsequent value inserted into the database.</param>
    /// <returns>A builder to further configure the property.</returns>
    public static PropertyBuilder UseDb2IdentityColumn(
        this PropertyBuilder propertyBuilder,
        long seed = 1,
        int increment = 1)
    {
        Check.NotNull(propertyBuilder, nameof(propertyBuilder));

        var property = propertyBuilder.Metadata;

        // The property is switched to IdentityColumn first, and then any HiLo sequence name and
        // schema are removed. This stops the two strategies' settings from coexisting on one
        // property.
        Db2PropertyExtensions.SetValueGenerationStrategy(property, Db2ValueGenerationStrategy.IdentityColumn);
        // The seed is stored as a long even when the int overload was called. With the defaults,
        // the first value is 1 and each further value adds 1.
        Db2PropertyExtensions.SetIdentitySeed(property, seed);
        Db2PropertyExtensions.SetIdentityIncrement(property, increment);
        Db2PropertyExtensions.SetHiLoSequenceName(property, null);
        Db2PropertyExtensions.SetHiLoSequenceSchema(property, null);

        return propertyBuilder;
    }

    /// <summary>
    /// Configures the property to use a Db2 IDENTITY column.
    /// </summary>
    /// <param name="propertyBuilder">The builder for the property being configured.</param>
    /// <param name="seed">The number to be used for the first value generated and inserted into the database.</param>
    /// <param name="increment">The number to increment by for each subsequent value inserted into the database.</param>
    /// <returns>A builder to further configure the property.</returns>
    public static PropertyBuilder UseDb2IdentityColumn(
        this PropertyBuilder propertyBuilder,
        int seed,
        int increment = 1)
        => propertyBuilder.UseDb2IdentityColumn((long)seed, increment);

    /// <summary>
    /// Configures the property to use a Db2 IDENTITY column.
    /// </summary>
    /// <typeparam name="TProperty">The property type of the property being configured.</typeparam>
    /// <param name="propertyBuilder">The builder for the property being configured.</param>
    /// <param name="seed">The number to be used for the first value generated and inserted into the database.</param>
    /// <param name="increment">The number to increment by for each subsequent value inserted into the database.</param>
    /// <returns>A builder to further configure the property.</returns>
    public static PropertyBuilder<TProperty> UseDb2IdentityColumn<TProperty>(
        this PropertyBuilder<TProperty> propertyBuilder,
        long seed = 1,
        int increment = 1)
        => (PropertyBuilder<TProperty>)UseDb2IdentityColumn((PropertyBuilder)propertyBuilder, seed, increment);

    /// <summary>
    /// Configures the property to use a Db2 IDENTITY column.
    /// </summary>
    /// <typeparam name="TProperty">The property type of the property being configured.</typeparam>
    /// <param name="propertyBuilder">The builder for the property being configured.</param>
    /// <param name="seed">The number to be used for the first value generated and inserted into the database.</param>
    /// <param name="increment">The number to increment by for each subsequent value inserted into the database.</param>
    /// <returns>A builder to further configure the property.</returns>
    public static PropertyBuilder<TProperty> UseDb2IdentityColumn<TProperty>(
        this PropertyBuilder<TProperty> propertyBuilder,
        int seed,
        int increment = 1)
        => (PropertyBuilder<TProperty>)UseDb2IdentityColumn((PropertyBuilder)propertyBuilder, (long)seed, increment);

    /// <summary>
    ///     Configures the value generation strategy to use for this property when targeting Db2.
    /// </summary>
    /// <param name="propertyBuilder">The builder for the property being configured.</param>
    /// <param name="valueGenerationStrategy">The value generation strategy to use.</param>
    /// <param name="fromDataAnnotation">Indicates whether the configuration was specified using a data annotation.</param>
    /// <returns>
    ///     The same builder instance so that multiple calls can be chained.
    /// </returns>
    public static IConventionPropertyBuilder? HasValueGenerationStrategy(
        this IConventionPropertyBuilder propertyBuilder,
        Db2ValueGenerationStrategy? valueGenerationStrategy,
        bool fromDataAnnotation = false)
    {
        // When a higher-priority source already holds a different strategy, nothing is changed and
        // the method returns null.
        if (propertyBuilder.CanSetAnnotation("Db2:ValueGenerationStrategy", valueGenerationStrategy, fromDataAnnotation))
        {
            Db2PropertyExtensions.SetValueGenerationStrategy(propertyBuilder.Metadata, valueGenerationStrategy, fromDataAnnotation);
            // Any strategy other than IdentityColumn, including null, clears the seed and
            // increment using the same configuration source. If a higher-priority source holds
            // them, those calls return null and the values stay as they are.
            if (valueGenerationStrategy != Db2ValueGenerationStrategy.IdentityColumn)
            {
                propertyBuilder.HasIdentityColumnSeed(seed: null, fromDataAnnotation);
                propertyBuilder.HasIdentityColumnIncrement(increment: null, fromDataAnnotation);
            }

            return propertyBuilder;
        }

        // Null tells the caller the configuration was not applied.
        return null;
    }

    /// <summary>
    ///     Configures the Identity seed to use for this property when targeting Db2.
    /// </summary>
    /// <param name="propertyBuilder">The builder for the property being configured.</param>
    /// <param name="seed">The Identity seed to use.</param>
    /// <param name="fromDataAnnotation">Indicates whether the configuration was specified using a data annotation.</param>
    /// <returns>
    ///     The same builder instance so that multiple calls can be chained.
    /// </returns>
    public static IConventionPropertyBuilder? HasIdentityColumnSeed(
        this IConventionPropertyBuilder propertyBuilder,
        long? seed,
        bool fromDataAnnotation = false)
    {
        // This overload checks and writes the property-level annotation. Per-table overrides are
        // left untouched.
        if (propertyBuilder.CanSetIdentityColumnSeed(seed, fromDataAnnotation))
        {
            Db2PropertyExtensions.SetIdentitySeed(propertyBuilder.Metadata, seed, fromDataAnnotation);
            return propertyBuilder;
        }

        return null;
    }

    /// <summary>
    ///     Configures the Identity seed to use for this property when targeting Db2.
    /// </summary>
    /// <param name="propertyBuilder">The builder for the property being configured.</param>
    /// <param name="seed">The Identity seed to use.</param>
    /// <param name="storeObject">The target store object.</param>
    /// <param name="fromDataAnnotation">Indicates whether the configuration was specified using a data annotation.</param>
    /// <returns>
    ///     The same builder instance so that multiple calls can be chained.
    /// </returns>
    public static IConventionPropertyBuilder? HasIdentityColumnSeed(
        this IConventionPropertyBuilder propertyBuilder,
        long? seed,
        in StoreObjectIdentifier storeObject,
        bool fromDataAnnotation = false)
    {
        // Only the overrides for this one store object are consulted. Other tables mapped from the
        // same property are unaffected.
        if (propertyBuilder.CanSetIdentityColumnSeed(seed, storeObject, fromDataAnnotation))
        {
            // The seed is stored on the per-table overrides, not on the property itself.
            Db2PropertyExtensions.SetIdentitySeed(propertyBuilder.Metadata, seed, storeObject, fromDataAnnotation);
            return propertyBuilder;
        }

        return null;
    }

    /// <summary>
    ///     Returns a value indicating whether the Db2 Identity seed may be configured from the current configuration source.
    /// </summary>
    /// <param name="propertyBuilder">The builder for the property being configured.</param>
    /// <param name="seed">The Identity seed.</param>
    /// <param name="storeObject">The target store object.</param>
    /// <param name="fromDataAnnotation">Indicates whether the configuration was specified using a data annotation.</param>
    /// <returns><see langword="true" /> if the configuration can be set.</returns>
    public static bool CanSetIdentityColumnSeed(
        this IConventionPropertyBuilder propertyBuilder,
        long? seed,
        in StoreObjectIdentifier storeObject,
        bool fromDataAnnotation = false)
    {
        var property = propertyBuilder.Metadata;
        var overrides = property.FindOverrides(storeObject);
        // When no overrides exist for this store object, there is nothing from another source that
        // could block the seed, so the answer is true.
        return overrides == null
               || overrides.Builder.CanSetAnnotation("Db2:IdentitySeed", seed, fromDataAnnotation);
    }

    /// <summary>
    ///     Configures the Identity increment to use for this property when targeting Db2.
    /// </summary>
    /// <param name="propertyBuilder">The builder for the property being configured.</param>
    /// <param name="increment">The Identity increment to use.</param>
    /// <param name="fromDataAnnotation">Indicates whether the configuration was specified using a data annotation.</param>
    /// <returns>
    ///     The same builder instance so that multiple calls can be chained.
    /// </returns>
    public static IConventionPropertyBuilder? HasIdentityColumnIncrement(
        this IConventionPropertyBuilder propertyBuilder,
        int? increment,
        bool fromDataAnnotation = false)
    {
        // When an increment from a higher-priority source already exists, it is kept and null is
        // returned.
        if (propertyBuilder.CanSetIdentityColumnIncrement(increment, fromDataAnnotation))
        {
            Db2PropertyExtensions.SetIdentityIncrement(propertyBuilder.Metadata, increment, fromDataAnnotation);
            return propertyBuilder;
        }

        return null;
    }

    /// <summary>
    ///     Returns a value indicating whether the Identity seed may be configured from the current configuration source.
    /// </summary>
    /// <param name="propertyBuilder">The builder for the property being configured.</param>
    /// <param name="seed">The Identity seed.</param>
    /// <param name="fromDataAnnotation">Indicates whether the configuration was specified using a data annotation.</param>
    /// <returns><see langword="true" /> if the configuration can be set.</returns>
    public static bool CanSetIdentityColumnSeed(
        [NotNull] this IConventionPropertyBuilder propertyBuilder,
        long? seed,
        bool fromDataAnnotation = false)
    {
        Check.NotNull(propertyBuilder, nameof(propertyBuilder));

        // The answer depends on both the incoming value and the source that set the current
        // annotation. It is not just a check for whether a value is already present.
        return propertyBuilder.CanSetAnnotation("Db2:IdentitySeed", seed, fromDataAnnotation);
    }

    /// <summary>
    ///     Returns a value indicating whether the Identity increment may be configured from the current configuration source.
    /// </summary>
    /// <param name="propertyBuilder">The builder for the property being configured.</param>
    /// <param name="increment">The Identity increment.</param>
    /// <param name="fromDataAnnotation">Indicates whether the configuration was specified using a data annotation.</param>
    /// <returns><see langword="true" /> if the configuration can be set.</returns>
    public static bool CanSetIdentityColumnIncrement(
        [NotNull] this IConventionPropertyBuilder propertyBuilder,
        int? increment,
        bool fromDataAnnotation = false)
    {
        Check.NotNull(propertyBuilder, nameof(propertyBuilder));

        return propertyBuilder.CanSetAnnotation("Db2:IdentityIncrement", increment, fromDataAnnotation);
    }
}
