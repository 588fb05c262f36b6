/*
 * Groups EF Core modification commands into one Db2 batch and reads the results back after
 * execution. Consecutive inserts with the same table, schema and column lists wait in a pending
 * list, and are written as one bulk insert when a different command arrives or when Complete runs.
 * Every other command goes through the base batch. ResultSetMappings is indexed in step with
 * ModificationCommands. The consume methods walk both lists together, reading either returned rows
 * or a rows-affected count, with offset rules chosen by flags on Db2GetConnInfo.
 */
using System.Text;
using System.Transactions;
using IBM.EntityFrameworkCore.Storage.Internal;
using IBM.EntityFrameworkCore.Update.Internal;
using IBM.EntityFrameworkCore.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Update;

namespace IBM.Data.Entity.Update.Internal
{
  /// <summary>
  /// Implements (command) <see cref="System.Data.Common.DbBatch" /> for a 
  /// <see cref="IBM.EntityFrameworkCore.Storage.Internal.Db2Connection" /> to the 
  /// database.
  /// </summary>
  public class Db2ModificationCommandBatch : AffectedCountModificationCommandBatch
  {
    private const int DefaultNetworkPacketSizeBytes = 4096;
    /// <summary>
    /// Upper bound on the estimated SQL text length that IsValid allows.
    /// </summary>
    private const int MaxScriptLength = 134_217_728; // 128 MB
    /// <summary>
    /// IsValid rejects the batch once more parameters than this have been added.
    /// </summary>
    private const int MaxParameterCount = 2100;
    /// <summary>
    /// Default command limit, used when no maxBatchSize is given.
    /// </summary>
    private const int MaxRowCount = 1000;
    private readonly List<IReadOnlyModificationCommand> _bulkInsertCommands = [];
    /// <summary>
    /// Inserts collected but not yet written to SqlBuilder. They all share the shape of the first
    /// entry, as enforced through CanBeInsertedInSameStatement, and are flushed by
    /// ApplyPendingBulkInsertCommands.
    /// </summary>
    private readonly List<IReadOnlyModificationCommand> _pendingBulkInsertCommands = [];

    /// <summary>
    ///     <para>
    ///         Initializes a new instance of the <see cref="Db2ModificationCommandBatch" /> class.
    ///     </para>
    ///     <para>
    ///         This type is typically used by database providers (and other extensions). It is generally
    ///         not used in application code.
    ///     </para>
    /// </summary>
    /// <param name="dependencies"> Service dependencies parameter class. </param>
    /// <param name="maxBatchSize">Max batch size.</param>
    public Db2ModificationCommandBatch(ModificationCommandBatchFactoryDependencies dependencies,
                                       int? maxBatchSize = null)
      : base(dependencies)
    {
      // A null argument gives a limit of 1000 commands per batch.
      MaxBatchSize = maxBatchSize ?? MaxRowCount;
    }

    /// <summary>
    /// The SQL generator to use.
    /// </summary>
    protected virtual IDb2UpdateSqlGenerator UpdateSqlGenerator
      => (IDb2UpdateSqlGenerator)base.UpdateSqlGenerator;

    /// <inheritdoc />
    protected override int MaxBatchSize { get; }

    /// <inheritdoc />
    protected override bool IsValid()
    {
      // The count includes the parameters of pending inserts, because AddCommand registers their
      // parameters as soon as it queues them.
      if (ParameterValues.Count > MaxParameterCount)

        return false;

      // Pending inserts are not in SqlBuilder yet, so their text length is estimated and added to
      // what is already written.
      var sqlBufferCount = SqlBuilder.Length;
      if (_pendingBulkInsertCommands.Count > 0)
      {
        // For each ModificationCommand
        // For each parameter (property)
        // {x}[{y}], 
        var _parameterCount = _pendingBulkInsertCommands[0].ColumnModifications.Count;
        // The estimate allows 128 per column name, two further 128 blocks, 6 per parameter
        // reference and 300 overhead. Example: 3 pending commands with 4 column modifications each
        // add 512 + 256 + 72 + 300 = 1140.
        sqlBufferCount += _parameterCount * 128 //Column Name
                        + 128
                        + 128
                        + _pendingBulkInsertCommands.Count * _parameterCount * 6 //index can address up to 999, so 5+1+[]
                        + 300; //Overhead
      }

      // The comparison is strict, so an estimate equal to the limit makes the batch invalid.
      return sqlBufferCount < MaxScriptLength;
    }

    private int CountParameters(IReadOnlyModificationCommand modificationCommand)
    {
      var parameterCount = 0;

      foreach (var columnModification in modificationCommand.ColumnModifications)
      {
        if (columnModification.UseCurrentValueParameter)
        {
          parameterCount++;
        }

        if (columnModification.UseOriginalValueParameter)
        {
          parameterCount++;
        }
      }

      return parameterCount;
    }

    private string GetBulkInsertCommandText(int lastIndex)
    {
      if (_bulkInsertCommands.Count == 0)
      {
        return string.Empty;
      }

      var stringBuilder = new StringBuilder();
      var resultSetMapping = UpdateSqlGenerator.AppendBulkInsertOperation(stringBuilder, _bulkInsertCommands, lastIndex - 1);

      for (int i = lastIndex - _bulkInsertCommands.Count; i < lastIndex; i++)
      {
        ResultSetMappings[i] = resultSetMapping;
      }

      if (resultSetMapping != ResultSetMapping.NoResults)
      {
        ResultSetMappings[lastIndex - 1] = ResultSetMapping.LastInResultSet;
      }

      return stringBuilder.ToString();
    }

    private void ApplyPendingBulkInsertCommands()
    {
      if (_pendingBulkInsertCommands.Count == 0)
      {
        return;
      }

      // The current mapping count is the position of the first pending command, and it is passed
      // to the generator as the starting index.
      var lastIndex = ResultSetMappings.Count;
      var wasCommandTextEmpty = IsCommandTextEmpty;
      // The generator appends one statement for all pending commands and returns a single mapping
      // that applies to each of them.
      var resultSetMapping = UpdateSqlGenerator
          .AppendBulkInsertOperation(SqlBuilder, _pendingBulkInsertCommands, lastIndex); 

      // One mapping is added per command, so ResultSetMappings stays aligned with
      // ModificationCommands indices.
      for (int i = 0; i < _pendingBulkInsertCommands.Count; i++)
      {
        ResultSetMappings.Add(resultSetMapping);
      }

      // When the statement returns rows, the final command is switched from NotLastInResultSet to
      // LastInResultSet. ConsumeResultSet stops reading at that command.
      if (resultSetMapping.HasFlag(ResultSetMapping.HasResultRow))
      {
        ResultSetMappings[^1] &= ~ResultSetMapping.NotLastInResultSet;
        ResultSetMappings[^1] |= ResultSetMapping.LastInResultSet;
      }
    }

    /// <inheritdoc />
    protected override void AddCommand(IReadOnlyModificationCommand modificationCommand)
    {
      // Only Added entities without a stored procedure mapping are queued for bulk insertion.
      if (modificationCommand.EntityState == EntityState.Added
          && modificationCommand.StoreStoredProcedure == null)
      {
        // A command with a different table, schema or column list closes the current group. The
        // existing group is written first, then the new command starts a fresh group.
        if (_pendingBulkInsertCommands.Count > 0
            && !CanBeInsertedInSameStatement(_pendingBulkInsertCommands[0], modificationCommand))
        {
          ApplyPendingBulkInsertCommands();
          // ApplyPendingBulkInsertCommands leaves the list intact, so the caller clears it here to
          // avoid writing the same commands twice.
          _pendingBulkInsertCommands.Clear();
        }

        _pendingBulkInsertCommands.Add(modificationCommand);
        // Parameters are added immediately so that IsValid counts them before the SQL is
        // generated.
        AddParameters(modificationCommand);

        return;
      }
       
      // Pending inserts are written before any non-insert command. This keeps the SQL order and
      // the ResultSetMappings order the same as the command order.
      if (_pendingBulkInsertCommands.Count > 0)
      {
        ApplyPendingBulkInsertCommands();
        _pendingBulkInsertCommands.Clear();
      }

      base.AddCommand(modificationCommand);
    }

    /// <inheritdoc />
    public override void Complete(bool moreBatchesExpected)
    {
      // Inserts still pending at the end of the batch are written before the base class finalizes
      // the command text.
      ApplyPendingBulkInsertCommands();

      base.Complete(moreBatchesExpected);
    }

    /// <inheritdoc />
    protected override void Consume([NotNull] RelationalDataReader reader)
    {
      // Declared outside the try so the catch can attach the entries of the command being
      // processed when the failure happened.
      var commandIndex = 0;
      try
      {
        bool? moreResults = null;
        while (commandIndex < ResultSetMappings.Count)
        {
          // Commands whose mapping lacks HasResultRow have no result set, so the loop steps past
          // them one at a time.
          if (ResultSetMappings[commandIndex].HasFlag(ResultSetMapping.HasResultRow))
          {
            // Both consumers return the index just after the last command they covered. That index
            // is where the loop resumes.
            commandIndex = ResultSetMappings[commandIndex].HasFlag(ResultSetMapping.ResultSetWithRowsAffectedOnly)
              ? ConsumeResultSetWithRowsAffectedOnly(commandIndex, reader)
              : ConsumeResultSet(commandIndex, reader);

            // Only the value from the last NextResult call survives the loop. If it is true, the
            // server sent a result set that no command accounted for.
            moreResults = reader.DbDataReader.NextResult();
          }
          else
          {
            commandIndex++;
          }
        }

        if (moreResults == true)
        {
          Dependencies.UpdateLogger.UnexpectedTrailingResultSetWhenSaving();
        }

        reader.Close();
      }
      catch (DbUpdateException)
      {
        // Update and concurrency exceptions raised while consuming pass through unchanged. Any
        // other error is wrapped below.
        throw;
      }
      catch (Exception ex)
      {
        throw new DbUpdateException(
            RelationalStrings.UpdateStoreException, ex, ModificationCommands[commandIndex].Entries);
      }
    }

    /// <inheritdoc />
    protected override async Task ConsumeAsync(
        RelationalDataReader reader,
        CancellationToken cancellationToken = default)
    {
      // Asynchronous counterpart of Consume, with the same index walking, trailing result check
      // and exception wrapping.
      var commandIndex = 0;
      try
      {
        bool? moreResults = null;
        while (commandIndex < ResultSetMappings.Count)
        {
          if (ResultSetMappings[commandIndex].HasFlag(ResultSetMapping.HasResultRow))
          {
            commandIndex = ResultSetMappings[commandIndex].HasFlag(ResultSetMapping.ResultSetWithRowsAffectedOnly)
              ? await ConsumeResultSetWithRowsAffectedOnlyAsync(commandIndex, reader, cancellationToken).ConfigureAwait(false)
              : await ConsumeResultSetAsync(commandIndex, reader, cancellationToken).ConfigureAwait(false);

            moreResults = await reader.DbDataReader.NextResultAsync(cancellationToken).ConfigureAwait(false);
          }
          else
          {
            commandIndex++;
          }
        }

        if (moreResults == true)
        {
          Dependencies.UpdateLogger.UnexpectedTrailingResultSetWhenSaving();
        }

        await reader.CloseAsync().ConfigureAwait(false);
      }
      catch (Exception ex) when (ex is not DbUpdateException)
      {
        throw new DbUpdateException(
            RelationalStrings.UpdateStoreException, ex, ModificationCommands[commandIndex].Entries);
      }
    }

    /// <inheritdoc />
    protected override int ConsumeResultSet(
        int startCommandIndex,
        [NotNull] RelationalDataReader reader)
    {
      var commandIndex = startCommandIndex;
      var rowsAffected = 0;
      // Reads one row per command until it reaches a command whose mapping lacks
      // NotLastInResultSet. That command ends the result set.
      do
      {
        var command = ModificationCommands[commandIndex];
        // A missing row means the server returned fewer rows than expected.
        if (!reader.Read())
        {
          // Counts the remaining commands in this result set to get the expected total. Example:
          // start at 5, where 5 and 6 are NotLastInResultSet and 7 is not, and the second read
          // fails. rowsAffected is 1, and rowsExpected rises from 2 to 3.
          var rowsExpected = rowsAffected + 1;
          while (++commandIndex < ResultSetMappings.Count
              && ResultSetMappings[commandIndex - 1].HasFlag(ResultSetMapping.NotLastInResultSet))
          {
            rowsExpected++;
          }
          ThrowAggregateUpdateConcurrencyException(reader, commandIndex, rowsExpected, rowsAffected);
        }
        else
        {
          var mapping = ResultSetMappings[commandIndex];
          // With row positions enabled, the last column holds the row's position relative to
          // startCommandIndex, so rows may arrive in any order. Example: start 4 and last column 2
          // send the row to command 6.
          var commandPosition = mapping.HasFlag(ResultSetMapping.HasResultRowPositions)
              ? startCommandIndex + reader.DbDataReader.GetInt32(reader.DbDataReader.FieldCount - 1)
              : commandIndex;

          ModificationCommands[commandPosition].PropagateResults(reader);
        }
        rowsAffected++;
      } while (
          ++commandIndex < ResultSetMappings.Count
          && ResultSetMappings[commandIndex - 1].HasFlag(ResultSetMapping.NotLastInResultSet));

      return commandIndex;

    }

    /// <inheritdoc />
    protected override async Task<int> ConsumeResultSetAsync(
        int startCommandIndex,
        [NotNull] RelationalDataReader reader,
        CancellationToken cancellationToken)
    {
      // Asynchronous twin of ConsumeResultSet, with the same row counting and position handling.
      var commandIndex = startCommandIndex;
      var rowsAffected = 0;

      do
      {
        var command = ModificationCommands[commandIndex];

        if (!await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
        {
          var rowsExpected = rowsAffected + 1;
          while (++commandIndex < ResultSetMappings.Count
              && ResultSetMappings[commandIndex - 1].HasFlag(ResultSetMapping.NotLastInResultSet))
          {
            rowsExpected++;
          }

          ThrowAggregateUpdateConcurrencyException(reader, commandIndex, rowsExpected, rowsAffected);
        }
        else
        {
          var mapping = ResultSetMappings[commandIndex];
          var commandPosition = mapping.HasFlag(ResultSetMapping.HasResultRowPositions)
                              ? startCommandIndex + reader.DbDataReader.GetInt32(reader.DbDataReader.FieldCount - 1)
                              : commandIndex;

          ModificationCommands[commandPosition].PropagateResults(reader);
        }
        rowsAffected++;
      } while (
          ++commandIndex < ResultSetMappings.Count
          && ResultSetMappings[commandIndex - 1].HasFlag(ResultSetMapping.NotLastInResultSet));

      return commandIndex;
    }


    /// <inheritdoc />
    protected override int ConsumeResultSetWithRowsAffectedOnly(
        int commandIndex,
        [NotNull] RelationalDataReader reader)
    {
      // Default when no server flag applies. Every branch below replaces it with a count over the
      // mappings.
      var expectedRowsAffected = 1; // rows affected by the insert command
      // This offset is subtracted from the reader's RecordsAffected before the comparison, so that
      // only the rows belonging to this group are checked.
      var offset = 0;
      if(Db2GetConnInfo.m_bAS400)
      {
        // For m_bAS400, the offset is commandIndex minus the number of earlier Added commands that
        // read back any column.
        offset = commandIndex;
        offset -= ModificationCommands.Take(commandIndex)
                                    .Where(p => p.ColumnModifications.Any(q => q.IsRead) && p.EntityState == EntityState.Added).Count();
        // Counts the mappings from commandIndex up to the first one carrying NotLastInResultSet or
        // LastInResultSet. Example: if indexes 3 and 4 carry neither flag and 5 carries
        // LastInResultSet, the count is 2 and commandIndex moves to 5.
        expectedRowsAffected = ResultSetMappings.Skip(commandIndex)
                                    .TakeWhile(i => !i.HasFlag(ResultSetMapping.NotLastInResultSet))
                                    .TakeWhile(i => !i.HasFlag(ResultSetMapping.LastInResultSet))
                                    .Count();
        commandIndex += expectedRowsAffected;
        // If the command where counting stopped ends a result set and is a Modified entity, one
        // more affected row is expected.
        if (commandIndex < ResultSetMappings.Count
          && ResultSetMappings[commandIndex].HasFlag(ResultSetMapping.LastInResultSet)
          && ModificationCommands[commandIndex].EntityState == EntityState.Modified)
        {
          expectedRowsAffected++;
        }
      }
      else if(Db2GetConnInfo.m_bOS390)
      {
        offset = commandIndex;
        // For m_bOS390, earlier Modified commands that read back columns are subtracted from the
        // offset. When commandIndex is 0 there is nothing earlier to count.
        if (commandIndex > 0) 
        {
          offset -= ModificationCommands.Take(commandIndex).Where(p => p.ColumnModifications.Any(q => q.IsRead) && p.EntityState == EntityState.Modified).Count();
        }
        expectedRowsAffected = ResultSetMappings.Skip(commandIndex)
                                    .TakeWhile(i => !i.HasFlag(ResultSetMapping.NotLastInResultSet))
                                    .TakeWhile(i => !i.HasFlag(ResultSetMapping.LastInResultSet))
                                    .Count();
        var currentDeletes = commandIndex + expectedRowsAffected;
        commandIndex += expectedRowsAffected;
        // Added commands that read back columns and directly follow the counted group also count
        // toward the expected rows. The index itself is not advanced past them.
        expectedRowsAffected += ModificationCommands.Skip(currentDeletes).TakeWhile(p => p.EntityState == EntityState.Added && p.ColumnModifications.Any(q => q.IsRead)).Count();
      }
      else if(Db2GetConnInfo.m_bIDS)
      {
        offset = commandIndex;
        // For m_bIDS, only LastInResultSet stops the count, so commands marked NotLastInResultSet
        // are included in it.
        expectedRowsAffected = ResultSetMappings.Skip(commandIndex)
                                    .TakeWhile(i => !i.HasFlag(ResultSetMapping.LastInResultSet))
                                    .Count();
        commandIndex += expectedRowsAffected;
        if (commandIndex < ResultSetMappings.Count
          && ResultSetMappings[commandIndex].HasFlag(ResultSetMapping.LastInResultSet)
          && ModificationCommands[commandIndex].EntityState == EntityState.Modified)
        {
          expectedRowsAffected++;
        }
      }
      else
      {
        // Default servers use an offset equal to the number of earlier mappings without
        // LastInResultSet, and add no extra row for Modified commands.
        offset = ResultSetMappings.Take(commandIndex).Where(i => !i.HasFlag(ResultSetMapping.LastInResultSet)).Count();
        expectedRowsAffected =  ResultSetMappings.Skip(commandIndex)
                                        .TakeWhile(i => !i.HasFlag(ResultSetMapping.NotLastInResultSet))
                                        .TakeWhile(i => !i.HasFlag(ResultSetMapping.LastInResultSet))
                                        .Count();
        commandIndex += expectedRowsAffected;
      }

      // The comparison uses the reader's rows-affected count minus the offset computed above.
      var rowsAffectedByInsert = reader.DbDataReader.RecordsAffected - offset;

      if (rowsAffectedByInsert != expectedRowsAffected)
      {
        // The exception is built with the index just past the group, together with the expected
        // and actual counts.
        ThrowAggregateUpdateConcurrencyException(reader, commandIndex, expectedRowsAffected, rowsAffectedByInsert);
      }

      // If the next command starts or continues a row-returning result set on the same reader
      // position, it is read now. The returned index lets Consume call NextResult only once.
      if (commandIndex < ResultSetMappings.Count())
      {
        if (ResultSetMappings[commandIndex].HasFlag(ResultSetMapping.NotLastInResultSet)
            || ResultSetMappings[commandIndex].HasFlag(ResultSetMapping.LastInResultSet))
        {
          commandIndex = ConsumeResultSet(commandIndex, reader);
        }
      }

      return commandIndex;
    }


    /// <inheritdoc />
    protected override async Task<int> ConsumeResultSetWithRowsAffectedOnlyAsync(
        int commandIndex,
        [NotNull] RelationalDataReader reader,
        CancellationToken cancellationToken)
    {
      // Asynchronous twin of ConsumeResultSetWithRowsAffectedOnly. The server branches, offsets
      // and expected counts match it line for line.
      var expectedRowsAffected = 1; // rows affected by the insert command
      var offset = 0;
      if (Db2GetConnInfo.m_bAS400)
      {
        offset = commandIndex;
        offset -= ModificationCommands.Take(commandIndex)
                                    .Where(p => p.ColumnModifications.Any(q => q.IsRead) && p.EntityState == EntityState.Added).Count();
        expectedRowsAffected = ResultSetMappings.Skip(commandIndex)
                                    .TakeWhile(i => !i.HasFlag(ResultSetMapping.NotLastInResultSet))
                                    .TakeWhile(i => !i.HasFlag(ResultSetMapping.LastInResultSet))
                                    .Count();
        commandIndex += expectedRowsAffected;
        if (commandIndex < ResultSetMappings.Count()
          && ResultSetMappings[commandIndex].HasFlag(ResultSetMapping.LastInResultSet)
          && ModificationCommands[commandIndex].EntityState == EntityState.Modified)
        {
          expectedRowsAffected++;
        }
      }
      else if(Db2GetConnInfo.m_bOS390)
      {
        offset = commandIndex;
        if (commandIndex > 0) 
        {
          offset -= ModificationCommands.Take(commandIndex).Where(p => p.ColumnModifications.Any(q => q.IsRead) && p.EntityState == EntityState.Modified).Count();
        }
        expectedRowsAffected = ResultSetMappings.Skip(commandIndex)
                                    .TakeWhile(i => !i.HasFlag(ResultSetMapping.NotLastInResultSet))
                                    .TakeWhile(i => !i.HasFlag(ResultSetMapping.LastInResultSet))
                                    .Count();
        var currentDeletes = commandIndex + expectedRowsAffected;
        commandIndex += expectedRowsAffected;
        expectedRowsAffected += ModificationCommands.Skip(currentDeletes).TakeWhile(p => p.EntityState == EntityState.Added && p.ColumnModifications.Any(q => q.IsRead)).Count();
      }
      else if(Db2GetConnInfo.m_bIDS)
      {
        offset = commandIndex;
        expectedRowsAffected = ResultSetMappings.Skip(commandIndex)
                                        .TakeWhile(i => !i.HasFlag(ResultSetMapping.LastInResultSet))
                                        .Count();
        commandIndex += expectedRowsAffected;
        if (commandIndex < ResultSetMappings.Count()
          && ResultSetMappings[commandIndex].HasFlag(ResultSetMapping.LastInResultSet)
          && ModificationCommands[commandIndex].EntityState == EntityState.Modified)
        {
          expectedRowsAffected++;
        }
      }
      else
      {
        offset = ResultSetMappings.Take(commandIndex).Where(i => !i.HasFlag(ResultSetMapping.LastInResultSet)).Count();
        expectedRowsAffected = ResultSetMappings.Skip(commandIndex)
                                    .TakeWhile(i => !i.HasFlag(ResultSetMapping.NotLastInResultSet))
                                    .TakeWhile(i => !i.HasFlag(ResultSetMapping.LastInResultSet))
                                    .Count();
        commandIndex += expectedRowsAffected;
      }

      var rowsAffectedByInsert = reader.DbDataReader.RecordsAffected - offset;

      if (rowsAffectedByInsert != expectedRowsAffected)
      {
        ThrowAggregateUpdateConcurrencyException(reader, commandIndex, expectedRowsAffected, rowsAffectedByInsert);
      }

      if (commandIndex < ResultSetMappings.Count())
      {
        if (ResultSetMappings[commandIndex].HasFlag(ResultSetMapping.NotLastInResultSet)
            || ResultSetMappings[commandIndex].HasFlag(ResultSetMapping.LastInResultSet))
        {
          // The result set that follows is read asynchronously with the same cancellation token.
          commandIndex = await ConsumeResultSetAsync(commandIndex, reader, cancellationToken);
        }
      }

      return commandIndex;
    }


    /// <summary>
    /// Two inserts share a statement only if table and schema match ordinally and their written and
    /// read column names match in the same order. Example: an insert that leaves one column to its
    /// default has a shorter write list and starts a new group.
    /// </summary>
    private bool CanBeInsertedInSameStatement(IReadOnlyModificationCommand firstCommand, IReadOnlyModificationCommand secondCommand)
    => string.Equals(firstCommand.TableName, secondCommand.TableName, StringComparison.Ordinal)
        && string.Equals(firstCommand.Schema, secondCommand.Schema, StringComparison.Ordinal)
        && firstCommand.ColumnModifications.Where(o => o.IsWrite).Select(o => o.ColumnName)
            .SequenceEqual(secondCommand.ColumnModifications.Where(o => o.IsWrite).Select(o => o.ColumnName))
        && firstCommand.ColumnModifications.Where(o => o.IsRead).Select(o => o.ColumnName)
            .SequenceEqual(secondCommand.ColumnModifications.Where(o => o.IsRead).Select(o => o.ColumnName));
  }
}
