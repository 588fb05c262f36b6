using IBM.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace IBM.EntityFrameworkCore
{
    //
    // Summary:
    //     Db2 specific extension methods for Microsoft.EntityFrameworkCore.Metadata.Builders.ComplexTypePropertyBuilder.
    public static class Db2ComplexTypePropertyBuilderExtensions
    {
        //
        // Summary:
        //     Configures the property to use the IDENTITY feature to generate values on insert
        //     for the current database provider, if supported.
        //
        // Parameters:
        //   propertyBuilder:
        //     The builder for the property being configured.
        //
        //   seed:
        //     The value that is used for the very first row loaded into the table.
        //
        //   increment:
        //     The incremental value that is added to the identity value of the previous row
        //     that was loaded.
        //
        // Returns:
        //     A builder to further configure the property.
        public static ComplexTypePropertyBuilder UseIdentityColumn(this ComplexTypePropertyBuilder propertyBuilder, long seed = 1L, int increment = 1)
        {
            // Settings are written straight to the property metadata, so a later call overwrites
            // an earlier one.
            IMutableProperty metadata = propertyBuilder.Metadata;
            // Marks the property as an identity column before its seed and increment are stored.
            metadata.SetValueGenerationStrategy(Db2ValueGenerationStrategy.IdentityColumn);
            metadata.SetIdentitySeed(seed);
            metadata.SetIdentityIncrement(increment);
            // Clears any HiLo sequence name and schema left from an earlier HiLo configuration, so
            // identity is the only strategy carried on the property.
            metadata.SetHiLoSequenceName((string)null);
            metadata.SetHiLoSequenceSchema(null);
            return propertyBuilder;
        }

        //
        // Summary:
        //     Configures the property to use the IDENTITY feature to generate values on insert
        //     for the current database provider, if supported.
        //
        // Parameters:
        //   propertyBuilder:
        //     The builder for the property being configured.
        //
        //   seed:
        //     The value that is used for the very first row loaded into the table.
        //
        //   increment:
        //     The incremental value that is added to the identity value of the previous row
        //     that was loaded.
        //
        // Returns:
        //     A builder to further configure the property.
        public static ComplexTypePropertyBuilder UseDb2IdentityColumn(this ComplexTypePropertyBuilder propertyBuilder, int seed, int increment = 1)
        {
            // The int seed widens to long and goes to the long overload. For example, a seed of
            // 100 becomes 100L with the default increment of 1.
            return propertyBuilder.UseIdentityColumn(seed, increment);
        }

        //
        // Summary:
        //     Configures the property to use the IDENTITY feature to generate values on insert
        //     for the current database provider, if supported.
        //
        // Parameters:
        //   propertyBuilder:
        //     The builder for the property being configured.
        //
        //   seed:
        //     The value that is used for the very first row loaded into the table.
        //
        //   increment:
        //     The incremental value that is added to the identity value of the previous row
        //     that was loaded.
        //
        // Type parameters:
        //   TProperty:
        //     The property type being configured.
        //
        // Returns:
        //     A builder to further configure the property.
        public static ComplexTypePropertyBuilder<TProperty> UseDb2IdentityColumn<TProperty>(this ComplexTypePropertyBuilder<TProperty> propertyBuilder, long seed = 1L, int increment = 1)
        {
            // The cast holds because UseIdentityColumn returns the same builder it was given.
            return (ComplexTypePropertyBuilder<TProperty>)propertyBuilder.UseIdentityColumn(seed, increment);
        }

        //
        // Summary:
        //     Configures the property to use the IDENTITY feature to generate values on insert
        //     for the current database provider, if supported.
        //
        // Parameters:
        //   propertyBuilder:
        //     The builder for the property being configured.
        //
        //   seed:
        //     The value that is used for the very first row loaded into the table.
        //
        //   increment:
        //     The incremental value that is added to the identity value of the previous row
        //     that was loaded.
        //
        // Type parameters:
        //   TProperty:
        //     The property type being configured.
        //
        // Returns:
        //     A builder to further configure the property.
        public static ComplexTypePropertyBuilder<TProperty> UseDb2IdentityColumn<TProperty>(this ComplexTypePropertyBuilder<TProperty> propertyBuilder, int seed, int increment = 1)
        {
            // An int seed widens to long. The cast relies on the same returned instance.
            return (ComplexTypePropertyBuilder<TProperty>)propertyBuilder.UseIdentityColumn(seed, increment);
        }
    }

}
