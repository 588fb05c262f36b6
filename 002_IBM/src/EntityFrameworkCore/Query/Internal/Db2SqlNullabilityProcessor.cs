/*
 * Adapts the EF Core null-semantics pass to Db2 by doing three things: reporting nullability for
 * the provider's own SQL expression types, rewriting IN over value lists and subqueries so results
 * follow the chosen null semantics, and walking SELECT expressions itself.
 * VisitCustomSqlExpression routes each Db2 expression to its visitor, and the base class drives
 * the rest of the tree. Visit(SelectExpression) also checks whether a projected CASE tests an IN,
 * but only when either Db2GetConnInfo platform flag is set. VisitIn later reads that instance
 * field to choose EXISTS over IN. The field is only ever set to true here, so it carries over to
 * every later IN the same instance visits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using IBM.EntityFrameworkCore.Query.Expressions.Internal;
using IBM.EntityFrameworkCore.Storage.Internal;
using IBM.EntityFrameworkCore.Utilities;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Query.SqlExpressions;

namespace IBM.EntityFrameworkCore.Query.Internal
{
    public class Db2SqlNullabilityProcessor : SqlNullabilityProcessor
    {
        /// <summary>
        /// Builds every replacement node this pass creates: constants, equalities, AND/OR, IS NULL,
        /// EXISTS and COALESCE.
        /// </summary>
        private readonly ISqlExpressionFactory _sqlExpressionFactory;

        /// <summary>
        /// Set by Visit(SelectExpression) when Db2GetConnInfo.m_bAS400 or m_bOS390 is set and a
        /// projected CASE has an IN test. Nothing here resets it. While it is true, VisitIn turns a
        /// subquery IN whose item and subquery column are both non-nullable into EXISTS instead of
        /// keeping the IN.
        /// </summary>
        private bool queryHasCaseWithInExpression = false;
        /// <summary>
        ///     You can use the <see cref="RelationalParameterBasedSqlProcessor"/> service instance to create one of these.
        ///     Do not cache or reuse instances of this type.
        /// </summary>
        /// <param name="dependencies"> Parameter object containing dependencies for this class. </param>
        /// <param name="useRelationalNulls">
        ///     A bool value indicating whether relational null semantics are being used.
        /// </param>
        public Db2SqlNullabilityProcessor(
            RelationalParameterBasedSqlProcessorDependencies dependencies,
            bool useRelationalNulls)
            : base(dependencies, useRelationalNulls)
        {
            _sqlExpressionFactory = dependencies.SqlExpressionFactory;
        }

        /// <inheritdoc />
        protected override SqlExpression VisitCustomSqlExpression(
            SqlExpression sqlExpression,
            bool allowOptimizedExpansion,
            out bool nullable)
            => sqlExpression switch
            {
                Db2RowNumberExpression rowNumberExpression
                    => VisitDb2RowNumber(rowNumberExpression, allowOptimizedExpansion, out nullable),
                Db2DatePartExpression datePartExpression
                    => VisitDb2DatePartExpression(datePartExpression, allowOptimizedExpansion, out nullable),
                Db2TrimFunctionExpression trimFunction
                    => VisitDb2TrimFunction(trimFunction, allowOptimizedExpansion, out nullable),
                Db2DayOfYearExpression dayExpression
                    => VisitDb2DayOfYearExpression(dayExpression, allowOptimizedExpansion, out nullable),
                Db2CastExpression castExpression
                    => VisitDb2CastExpression(castExpression, allowOptimizedExpansion, out nullable),
                _ => base.VisitCustomSqlExpression(sqlExpression, allowOptimizedExpansion, out nullable)
            };

        /// <summary>
        /// Returns the cast unchanged, without visiting its operand, and reports it as
        /// non-nullable. Callers therefore add no null compensation around it, even under C# null
        /// semantics.
        /// </summary>
        public virtual SqlExpression VisitDb2CastExpression(
            Db2CastExpression db2CastExpression,
            bool allowOptimizedExpansion,
            out bool nullable)
        {
            Check.NotNull(db2CastExpression, nameof(db2CastExpression));
            nullable = false;
            return db2CastExpression;
        }

        /// <summary>
        /// The expression is returned as is, and its arguments are not visited. Under relational
        /// nulls it is reported non-nullable, so no compensation is added. Otherwise it is reported
        /// nullable, so an equality against it gets the base processor's IS NULL handling.
        /// </summary>
        public virtual SqlExpression VisitDb2DatePartExpression(
            Db2DatePartExpression db2DatePartExpression,
            bool allowOptimizedExpansion,
            out bool nullable)
        {
            Check.NotNull(db2DatePartExpression, nameof(db2DatePartExpression));
            if (UseRelationalNulls)
            {
                nullable = false;
            }
            else
            {
                nullable = true;
            }

            return db2DatePartExpression;
        }

        /// <summary>
        /// Same rule as VisitDb2DatePartExpression: it is nullable exactly when UseRelationalNulls
        /// is false, and the node comes back without its parts being visited.
        /// </summary>
        public virtual SqlExpression VisitDb2DayOfYearExpression(
            Db2DayOfYearExpression db2DayOfYearExpression,
            bool allowOptimizedExpansion,
            out bool nullable)
        {
            Check.NotNull(db2DayOfYearExpression, nameof(db2DayOfYearExpression));
            if (UseRelationalNulls)
            {
                nullable = false;
            }
            else
            {
                nullable = true;
            }

            return db2DayOfYearExpression;
        }

        /// <summary>
        /// Same nullability rule as the date-part visitor, but this method is not virtual, so a
        /// derived processor cannot replace it.
        /// </summary>
        public SqlExpression VisitDb2TrimFunction(
            Db2TrimFunctionExpression db2TrimFunctionExpression,
            bool allowOptimizedExpansion,
            out bool nullable)
        {
            Check.NotNull(db2TrimFunctionExpression, nameof(db2TrimFunctionExpression));
            if (UseRelationalNulls)
            {
                nullable = false;
            }
            else
            {
                nullable = true;
            }

            return db2TrimFunctionExpression;
        }

        /// <summary>
        /// Rebuilds the node only if a partition or ordering changed, so an untouched expression
        /// keeps its identity and callers comparing references see no change. The result is never
        /// nullable, since ROW_NUMBER always yields a number.
        /// </summary>
        protected virtual SqlExpression VisitDb2RowNumber(
            [NotNull] Db2RowNumberExpression rowNumberExpression,
            bool allowOptimizedExpansion,
            out bool nullable)
        {
            Check.NotNull(rowNumberExpression, nameof(rowNumberExpression));

            var changed = false;
            var partitions = new List<SqlExpression>();
            foreach (var partition in rowNumberExpression.Partitions)
            {
                // Child nullability is discarded. Partitions and orderings only need their own
                // rewrites, not compensation on this node.
                var newPartition = Visit(partition, out _);
                changed |= newPartition != partition;
                partitions.Add(newPartition);
            }

            var orderings = new List<OrderingExpression>();
            foreach (var ordering in rowNumberExpression.Orderings)
            {
                var orderingExpression = ordering.Update(Visit(ordering.Expression, out _));
                changed |= orderingExpression != ordering;
                orderings.Add(orderingExpression);
            }

            nullable = false;

            return changed
                ? rowNumberExpression.Update(partitions, orderings)
                : rowNumberExpression;
        }

        /// <summary>
        /// Returns false only for a constant holding an array with no null element; any other
        /// expression, such as a parameter or column, counts as possibly containing nulls. Example:
        /// {1, null} returns true at index 1, while {1, 2} and an empty array return false.
        /// </summary>
        private static bool MayContainNulls(SqlExpression arrayExpression)
        {
            if (arrayExpression is SqlConstantExpression constantExpression
                && constantExpression.Value is Array values)
            {
                for (var i = 0; i < values.Length; i++)
                {
                    if (values.GetValue(i) == null)
                    {
                        return true;
                    }
                }

                return false;
            }

            return true;
        }
        /// <summary>
        /// True for a literal NULL, or for a parameter whose current value in ParameterValues is
        /// null. The answer therefore depends on this execution's parameter values.
        /// </summary>
        private bool IsNull(SqlExpression? expression)
            => (expression is SqlConstantExpression { Value: null })
            || (expression is SqlParameterExpression parameterExpression
                && this.ParameterValues[parameterExpression.Name] == null);

        /// <summary>
        /// Matches only a boolean literal; a parameter holding true is not recognised.
        /// </summary>
        private bool IsTrue(SqlExpression? expression)
            => expression is SqlConstantExpression { Value: true };

        private bool IsFalse(SqlExpression? expression)
            => expression is SqlConstantExpression { Value: false };

        /// <summary>
        /// Rewrites an IN so its result follows the semantics chosen by UseRelationalNulls. The
        /// subquery form is handled first and returns in every branch. The value-list form below
        /// covers literal lists and expanded list parameters. allowOptimizedExpansion means the
        /// caller treats NULL like false, as in WHERE, which lets several branches keep the plain
        /// IN.
        /// </summary>
        protected override SqlExpression VisitIn(InExpression inExpression, bool allowOptimizedExpansion, out bool nullable)
        {
            // Visited once up front. itemNullable drives every later choice, and this visited item
            // is the one placed into rebuilt predicates.
            var item = Visit(inExpression.Item, out var itemNullable);

            if (inExpression.Subquery is not null)
            {
                var subquery = Visit(inExpression.Subquery);
                // A subquery filtered by constant false yields no rows, so the IN is false
                // whatever the item is.
                if (IsFalse(subquery.Predicate))
                {
                    nullable = false;
                    return _sqlExpressionFactory.Constant(false, inExpression.TypeMapping);
                }

                // Single() requires exactly one projected column, the value the item is compared
                // against.
                var subqueryItem = subquery.Projection.Single().Expression;
                inExpression = inExpression.Update(item, subquery);

                var subqueryItemInner = subqueryItem;
                // Convert wrappers are peeled off. For example, a CAST over a non-nullable column
                // still counts as a column that never yields NULL.
                while (subqueryItemInner is SqlUnaryExpression
                       {
                           OperatorType: ExpressionType.Convert or ExpressionType.ConvertChecked
                       } unaryExpression)
                {
                    subqueryItemInner = unaryExpression.Operand;
                }

                // Only a bare non-nullable column, after unwrapping, qualifies; any computed
                // projection is treated as possibly NULL.
                var shouldRemoveNulls = subqueryItemInner is ColumnExpression { IsNullable: false };

                if (UseRelationalNulls)
                {
                    // The IN stays as is. It can be NULL if the item is nullable or the subquery
                    // may return a NULL row.
                    nullable = itemNullable || !shouldRemoveNulls;
                    return inExpression;
                }

                // From here every result must yield only true or false. A nullable item over a
                // possibly-NULL subquery matches no branch below and falls through to the EXISTS
                // rewrite.
                nullable = false;

                if (itemNullable)
                {
                    if (shouldRemoveNulls)
                    {
                        // A NULL item can never match a set without NULLs, so the answer is false.
                        if (IsNull(item))
                        {
                            return _sqlExpressionFactory.Constant(false, inExpression.TypeMapping);
                        }

                        // Outside a filter, NULL IN (...) yields NULL; adding AND item IS NOT NULL
                        // turns that case into false. Inside a filter NULL already acts as false,
                        // so the bare IN suffices.
                        if (!allowOptimizedExpansion)
                        {
                            return _sqlExpressionFactory.AndAlso(
                                inExpression,
                                _sqlExpressionFactory.IsNotNull(item));
                        }

                        return inExpression;
                    }
                }
                else if (shouldRemoveNulls)
                {
                    /* Universal SQL Support Start */
                    if (!queryHasCaseWithInExpression)
                    {
                        // With the flag unset, both sides are non-null and the IN is exact. With
                        // it set, control falls through to the EXISTS rewrite.
                        return inExpression;
                    }
                    /* Universal SQL Support End */
                }
                else
                {
                    // The item is non-null but the subquery may return NULL, so a miss yields
                    // NULL, which a filter treats as false.
                    if (allowOptimizedExpansion)
                    {
                        return inExpression;
                    }

                    if (!PreferExistsToInWithCoalesce)
                    {
                        // COALESCE(IN, FALSE) maps that NULL to false. When
                        // PreferExistsToInWithCoalesce is set, the EXISTS rewrite is used instead.
                        return _sqlExpressionFactory.Coalesce(inExpression, _sqlExpressionFactory.Constant(false));
                    }
                }

                // Rewrite as EXISTS over the subquery, correlated on the item:
                subquery = subquery.Update(
                    Array.Empty<ProjectionExpression>(),
                    subquery.Tables,
                    subquery.Predicate,
                    subquery.GroupBy,
                    subquery.Having,
                    subquery.Orderings,
                    subquery.Limit,
                    subquery.Offset);
                // The projection was emptied because EXISTS only tests for rows. The correlation
                // column = item is visited with optimized expansion, since it sits in the
                // subquery's WHERE, and the base class applies its null semantics to that
                // equality.
                var predicate = VisitSqlBinary(_sqlExpressionFactory.Equal(subqueryItem, item), true, out var _);
                subquery.ApplyPredicate(predicate);
                // Ordering cannot change whether a row exists, so it is removed.
                subquery.ClearOrdering();
                return _sqlExpressionFactory.Exists(subquery);
            }

            // The value-list path reports a non-nullable result in every branch.
            nullable = false;

            // Returns the IN with its values cleaned up. In the literal-list branch, hasNull
            // reports any NULL value seen and nullableItems collects visited values that may be
            // NULL. removeNulls drops NULLs and removeNullables drops nullable values. A new list
            // is allocated only once something differs, the earlier values are copied into it, and
            // otherwise result.Values is reused.
            InExpression ProcessInValues(InExpression result, bool removeNulls, bool removeNullables, out bool hasNull, out List<SqlExpression> nullableItems)
            {
                List<SqlExpression>? processedValues = null;

                hasNull = false;
                nullableItems = new();

                if (result.ValuesParameter is SqlParameterExpression valuesParameter)
                {
                    // The parameter is expanded into literals, so the SQL depends on this
                    // execution's values; DoNotCache stops it being reused for other values.
                    DoNotCache();
                    var typeMapping = valuesParameter.TypeMapping;

                    // A null list is treated as empty, which later yields constant false.
                    var values = (IEnumerable?)ParameterValues[valuesParameter.Name] ?? Array.Empty<object>();
                    processedValues = new();
                    foreach (var value in values)
                    {
                        if ((value == null) && removeNulls)
                        {
                            hasNull = true;
                            continue;
                        }

                        // Each value becomes a constant with the parameter's type mapping. hasNull
                        // is set only for removed NULLs, and this branch never fills
                        // nullableItems.
                        var sqlConstantExpression = _sqlExpressionFactory.Constant(value, typeMapping);
                        processedValues.Add(sqlConstantExpression);
                    }

                    return result.Update(result.Item, processedValues);
                }

                // Example with removeNulls set: for (1, NULL, 2), at i = 1 the list is created
                // holding 1, the NULL is skipped and hasNull set, then 2 is appended, giving (1,
                // 2).
                for (var i = 0; i < result.Values.Count; i++)
                {
                    var value = (result.Values)[i];
                    if (IsNull(value))
                    {
                        hasNull = true;
                        if (removeNulls && processedValues == null)
                        {
                            processedValues = new List<SqlExpression>(result.Values.Count - 1);
                            for (var j = 0; j < i; j++)
                            {
                                processedValues.Add((result.Values)[j]);
                            }
                        }

                        continue;
                    }

                    // nullValue reports whether the rewritten value may be NULL at run time, such
                    // as a nullable column or parameter.
                    var processedValue = Visit(value, out var nullValue);

                    if (nullValue)
                    {
                        nullableItems.Add(processedValue);
                        // A dropped nullable value is compared to the item separately, with null
                        // semantics, by BuildNullableItem.
                        if (removeNullables)
                        {
                            if (processedValues is null)
                            {
                                processedValues = new List<SqlExpression>(result.Values.Count - 1);
                                for (var j = 0; j < i; j++)
                                {
                                    processedValues.Add(result.Values[j]);
                                }
                            }

                            continue;
                        }
                    }

                    // A value changed by the visit forces the copy, so that its rewritten node
                    // replaces the original.
                    if (!ReferenceEquals(value, processedValue) && processedValues == null)
                    {
                        processedValues = new List<SqlExpression>(result.Values.Count - 1);
                        for (var j = 0; j < i; j++)
                        {
                            processedValues.Add(result.Values[j]);
                        }
                    }

                    processedValues?.Add(processedValue);
                }

                return result.Update(result.Item, processedValues ?? result.Values);
            }

            // Produces new items consisting of the set of the existing items along with a "nullable item", i.e. a nullable column
            // or parameter (e.g. WHERE x IN (1, p))
            SqlExpression BuildNullableItem(SqlExpression expression, SqlExpression nullableValue)
                => _sqlExpressionFactory.OrElse(
                    expression,
                    VisitSqlBinary(_sqlExpressionFactory.Equal(item, nullableValue), allowOptimizedExpansion: allowOptimizedExpansion, out var _));

            if (UseRelationalNulls)
            {
                // NULL and nullable values are kept. An empty list is false and a single value
                // becomes a plain equality.
                inExpression = ProcessInValues(inExpression, removeNulls: false, removeNullables: false, out var _, out var _);

                return inExpression.Values switch
                {
                    [] => _sqlExpressionFactory.Constant(false, inExpression.TypeMapping),
                    [var singleValue] => _sqlExpressionFactory.Equal(inExpression.Item, singleValue),
                    _ => inExpression
                };
            }

            // For two-valued logic, we can optimize out null values, since they don't change the meaning of IN.
            inExpression = ProcessInValues(inExpression, removeNulls: true, removeNullables: false, out var hasNull, out var nullableItems);

            switch (inExpression.Values)
            {
                case []:
                    // Only NULLs were listed. Under C# semantics item IN (NULL) means item ==
                    // null, so x IN (NULL) becomes x IS NULL, while a non-nullable item can never
                    // match.
                    return hasNull && itemNullable
                        ? _sqlExpressionFactory.IsNull(item)
                        : _sqlExpressionFactory.Constant(false, inExpression.TypeMapping);

                case [var singleValue]:
                    // One value left: the IN becomes an equality, or IS NULL OR equality when a
                    // NULL was removed. Visiting the result again lets the base class apply null
                    // semantics to that equality.
                    var result = itemNullable && hasNull
                        ? _sqlExpressionFactory.OrElse(
                            _sqlExpressionFactory.IsNull(item), _sqlExpressionFactory.Equal(item, singleValue))
                        : _sqlExpressionFactory.Equal(item, singleValue);

                    return Visit(result, allowOptimizedExpansion, out _);
            }

            // Neither the item nor any value can be NULL, so both semantics give the same answer.
            if (!itemNullable && nullableItems.Count == 0)
            {
                return inExpression;
            }

            if (allowOptimizedExpansion)
            {
                // In a filter, a non-null item may meet nullable values, because NULL acts as
                // false. A nullable item is fine only if the list held no NULL and no nullable
                // value.
                if (!itemNullable || !hasNull && nullableItems.Count == 0)
                {
                    return inExpression;
                }
            }

            // Example: for nullable x IN (1, NULL, @p), the first pass gives (1, @p) with hasNull
            // true and nullableItems [@p]. This pass gives (1), and the result is (x IN (1) OR x
            // IS NULL) OR x = @p.
            if (nullableItems.Count > 0)
            {
                // NULL literals were already removed by the first pass, so this pass only drops
                // the nullable values, and its hasNull is discarded.
                inExpression = ProcessInValues(inExpression, removeNulls: true, removeNullables: true, out _, out nullableItems);
            }

            // if item is nullable, we need to do IN (1, 2) OR [item] IS NULL or AND [item] IS NOT NULL, depending on whether IN contained NULL
            SqlExpression inWithoutNull = inExpression;
            if (itemNullable)
            {
                // A listed NULL means a null item must match, hence OR item IS NULL. Otherwise AND
                // item IS NOT NULL turns a NULL result into false.
                inWithoutNull = hasNull
                    ? _sqlExpressionFactory.OrElse(inExpression, _sqlExpressionFactory.IsNull(item))
                    : _sqlExpressionFactory.AndAlso(inExpression, _sqlExpressionFactory.IsNotNull(item));
            }

            if (nullableItems.Count == 0)
            {
                // We're done - no nullable items among the values
                return inWithoutNull;
            }

            // Nullable items were taken out of the IN (WHERE x.Nullable IN (3, @p)).
            // Now join all of those with [original item] == [nullable item].
            // The final form is: ([v].[Nullable] IN (3) AND [v].[Nullable] IS NOT NULL) OR [v].[Nullable] == @p
            return nullableItems.Aggregate(
                inWithoutNull,
                (expr, nullableValue) => BuildNullableItem(expr, nullableValue));
        }

        #region To supress EF warnings while processing OrderBy

        /// <summary>
        /// Walks a SELECT like the base processor, but first sets queryHasCaseWithInExpression
        /// before any IN in it is visited. Each part is rebuilt lazily, and the select is updated
        /// only when something changed.
        /// </summary>
        protected override SelectExpression Visit(SelectExpression selectExpression)
        {
            var changed = false;

            // Each cast requires the collection to be a List at run time. The variable is written
            // only after it has been swapped for a new list, so the original collection is never
            // modified.
            var projections = (List<ProjectionExpression>)selectExpression.Projection;
            for (int index = 0;  index < selectExpression.Projection.Count; index++)
            {
                var project = selectExpression.Projection[index];
                // Suppress nullability warning on EF 7 generated sql's in case statement
                if (Db2GetConnInfo.m_bAS400 ||
                    Db2GetConnInfo.m_bOS390)
                {
                    if (project.Expression is CaseExpression caseExpression)
                    {
                        if (caseExpression.WhenClauses.Any(p => p.Test is InExpression))
                        {
                            queryHasCaseWithInExpression = true;
                        }
                    }
                }
                
                // Projections are visited without optimized expansion, because a projected value
                // must keep NULL and false apart.
                var newProject = project.Update(Visit(project.Expression, out _));
                // On the first change a new list is started holding the unchanged earlier
                // projections; from then on every projection, changed or not, is appended.
                if (newProject != project
                    && ReferenceEquals(projections, selectExpression.Projection))
                {
                    projections = new List<ProjectionExpression>();
                    for (var i = 0; i < index; i++)
                    {
                        projections.Add(selectExpression.Projection[i]);
                    }

                    changed = true;
                }

                if (!ReferenceEquals(projections, selectExpression.Projection))
                {
                    projections.Add(newProject);
                }
            }

            var tables = (List<TableExpressionBase>)selectExpression.Tables;
            for (var index = 0; index < selectExpression.Tables.Count; index++)
            {
                var table = selectExpression.Tables[index];
                var newTable = Visit(table);
                if (newTable != table
                    && ReferenceEquals(tables, selectExpression.Tables))
                {
                    tables = new List<TableExpressionBase>();
                    for (var i = 0; i < index; i++)
                    {
                        tables.Add(selectExpression.Tables[i]);
                    }

                    changed = true;
                }

                if (!ReferenceEquals(tables, selectExpression.Tables))
                {
                    tables.Add(newTable);
                }
            }

            // The predicate is a filter, so optimized expansion is allowed. A predicate reduced to
            // literal true is dropped, which leaves no WHERE.
            var predicate = Visit(selectExpression.Predicate, allowOptimizedExpansion: true, out _);
            changed |= predicate != selectExpression.Predicate;
            if (IsTrue(predicate))
            {
                predicate = null;
                changed = true;
            }

            var groupings = (List<SqlExpression>)selectExpression.GroupBy;
            for (var index = 0; index < selectExpression.GroupBy.Count; index++)
            {
                var groupingKey = selectExpression.GroupBy[index];
                var newGroupingKey = Visit(groupingKey, out _);
                if (newGroupingKey != groupingKey
                    && ReferenceEquals(groupings, selectExpression.GroupBy))
                {
                    groupings = new List<SqlExpression>();
                    for (var i = 0; i < index; i++)
                    {
                        groupings.Add(selectExpression.GroupBy[i]);
                    }

                    changed = true;
                }

                if (!ReferenceEquals(groupings, selectExpression.GroupBy))
                {
                    groupings.Add(newGroupingKey);
                }
            }

            // HAVING follows the same rules as WHERE.
            var havingExpression = Visit(selectExpression.Having, allowOptimizedExpansion: true, out _);
            changed |= havingExpression != selectExpression.Having;
            if (IsTrue(havingExpression))
            {
                havingExpression = null;
                changed = true;
            }

            var orderings = (List<OrderingExpression>)selectExpression.Orderings;
            for (var index = 0; index < selectExpression.Orderings.Count; index++)
            {
                var ordering = selectExpression.Orderings[index];
                // Ordering keys, like projections, are visited without optimized expansion.
                var orderingExpression = ordering.Update(Visit(ordering.Expression, out _));
                if (orderingExpression != ordering
                    && ReferenceEquals(orderings, selectExpression.Orderings))
                {
                    orderings = new List<OrderingExpression>();
                    for (var i = 0; i < index; i++)
                    {
                        orderings.Add(selectExpression.Orderings[i]);
                    }

                    changed = true;
                }

                if (!ReferenceEquals(orderings, selectExpression.Orderings))
                {
                    orderings.Add(orderingExpression);
                }
            }

            // Offset and limit count as changed only when the visit returns a different node.
            var offset = Visit(selectExpression.Offset, out _);
            changed |= offset != selectExpression.Offset;

            var limit = Visit(selectExpression.Limit, out _);
            changed |= limit != selectExpression.Limit;

            // Update takes limit before offset, the same order as the subquery Update call in
            // VisitIn.
            return changed
                ? selectExpression.Update(
                    projections, tables, predicate, groupings, havingExpression, orderings, limit, offset)
                : selectExpression;
        }
        #endregion
    }
}
