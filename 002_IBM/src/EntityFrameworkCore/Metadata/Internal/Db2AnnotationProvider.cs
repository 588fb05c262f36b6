/*
 * Supplies Db2-specific annotations for a unique constraint, table index or column when the
 * relational model is described at design time; otherwise each method yields nothing. Each method
 * builds a StoreObjectIdentifier from the table's name and schema and reads settings from the
 * first model object mapped to that item. An annotation is yielded only for a setting that has a
 * value.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Conventions;

namespace IBM.EntityFrameworkCore.Metadata.Internal
{
    public class Db2AnnotationProvider : RelationalAnnotationProvider
    {
        public Db2AnnotationProvider(RelationalAnnotationProviderDependencies dependencies) : base(dependencies)
        {
        }

        public override IEnumerable<IAnnotation> For(IUniqueConstraint constraint, bool designTime)
        {
            if (!designTime)
            {
                yield break;
            }

            // Only the first mapped key is read, so settings on any other key sharing this
            // constraint are not consulted.
            var key = constraint.MappedKeys.First();
            var table = constraint.Table;
            var storeObject = StoreObjectIdentifier.Table(table.Name, table.Schema);
            // The pattern match skips the annotation when no clustered setting exists, so an unset
            // value stays distinct from an explicit false.
            if (key.IsClustered(storeObject) is bool isClustered)
            {
                yield return new Annotation("Db2:Clustered", isClustered);
            }
        }

        public override IEnumerable<IAnnotation> For(ITableIndex index, bool designTime)
        {
            if (!designTime)
            {
                yield break;
            }
            var modelIndex = index.MappedIndexes.First();
            var table = StoreObjectIdentifier.Table(index.Table.Name, index.Table.Schema);

            if (modelIndex.IsClustered(table) is bool isClustered)
            {
                yield return new Annotation("Db2:Clustered", isClustered);
            }

            if (modelIndex.GetIncludeProperties(table) is IReadOnlyList<string> includeProperties)
            {
                // Include settings hold model property names, so each is resolved through the
                // entity type to its column name in this table.
                var includeColumns = includeProperties.Select(p => modelIndex.DeclaringEntityType.FindProperty(p).GetColumnName(table)).ToArray();
                yield return new Annotation("Db2:Include", includeColumns);
            }

            if (modelIndex.IsCreatedOnline(table) is bool isCreatedOnline)
            {
                yield return new Annotation("Db2:Online", isCreatedOnline);
            }

            if (modelIndex.GetFillFactor(table) is int fillFactor)
            {
                yield return new Annotation("Db2:FillFactor", fillFactor);
            }
        }

        public override IEnumerable<IAnnotation> For(IColumn column, bool designTime)
        {
            if (!designTime)
            {
                yield break;
            }

            var table = StoreObjectIdentifier.Table(column.Table.Name, column.Table.Schema);
            // The first property on this column that uses the identity strategy supplies the seed
            // and increment; if there is none, no annotation is yielded.
            var modelProperty = column.PropertyMappings.Select(m => m.Property).FirstOrDefault(p => p.GetValueGenerationStrategy(table) == Db2ValueGenerationStrategy.IdentityColumn);

            if (modelProperty != null)
            {
                var seed = modelProperty.GetIdentitySeed(table);
                var increment = modelProperty.GetIdentityIncrement(table);
                yield return new Annotation("Db2:Identity",
                    string.Format(CultureInfo.InvariantCulture, "{0}, {1}", seed ?? 1, increment ?? 1));
            }
        }
    }
}
