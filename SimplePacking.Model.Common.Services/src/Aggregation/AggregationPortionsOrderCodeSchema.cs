/*
 * Checks for and carries out an in-place SQLite schema upgrade of the AggregationPortions table:
 * adding a nullable OrderCode column, filling it from TP and indexing it. IsMigrationRequiredAsync
 * runs the same checks without changing anything, and MigrateAsync applies each step that is still
 * missing. Both methods work on the context's underlying DbConnection and share the two private
 * lookups against SQLite's catalog. Running MigrateAsync again skips an existing column and index
 * and updates only rows whose OrderCode is still null or empty.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.EntityFrameworkCore;

namespace SimplePacking.Model.Common.Services.Aggregation
{
    /// <summary>
    /// Reports what MigrateAsync did. Every member keeps its default when the table does not exist.
    /// </summary>
    internal sealed class AggregationPortionsOrderCodeMigrationResult
    {
        public int UpdatedRows { get; set; }
        public bool ColumnCreated { get; set; }
        public bool IndexCreated { get; set; }
    }

    internal static class AggregationPortionsOrderCodeSchema
    {
        /// <summary>
        /// The same name is used both for the existence check and in the CREATE INDEX statement.
        /// </summary>
        internal const string IndexName = "IX_AggregationPortions_OrderCode";

        public static async Task<bool> IsMigrationRequiredAsync(
            StatisticsDataContext dataContext,
            CancellationToken cancellationToken)
        {
            DbConnection connection = dataContext.Database.GetDbConnection();
            // The connection is opened only if it is closed, and the finally block closes it only
            // in that case, so a connection the caller already opened stays open.
            var shouldClose = connection.State != ConnectionState.Open;
            if (shouldClose)
            {
                await connection.OpenAsync(cancellationToken);
            }

            try
            {
                // Without the table there is nothing to migrate, so the answer is false rather
                // than true.
                if (!await ObjectExistsAsync(connection, "table", "AggregationPortions", cancellationToken))
                {
                    return false;
                }

                if (!await ColumnExistsAsync(connection, "AggregationPortions", "OrderCode", cancellationToken))
                {
                    return true;
                }

                if (!await ObjectExistsAsync(connection, "index", IndexName, cancellationToken))
                {
                    return true;
                }

                using DbCommand command = connection.CreateCommand();
                // This filter matches the WHERE clause of the UPDATE in MigrateAsync, so a true
                // result means that update would change at least one row. LIMIT 1 inside EXISTS
                // stops the scan at the first such row.
                command.CommandText = @"
SELECT EXISTS(
    SELECT 1
    FROM AggregationPortions
    WHERE TP IS NOT NULL
      AND TP <> ''
      AND (OrderCode IS NULL OR OrderCode = '')
    LIMIT 1)";

                // SQLite returns EXISTS as an integer 0 or 1, which is converted here.
                var result = Convert.ToInt32(await command.ExecuteScalarAsync(cancellationToken));
                return result != 0;
            }
            finally
            {
                // Because this runs in finally, the connection is closed even on an exception or
                // cancellation.
                if (shouldClose)
                {
                    connection.Close();
                }
            }
        }

        public static async Task<AggregationPortionsOrderCodeMigrationResult> MigrateAsync(
            StatisticsDataContext dataContext,
            CancellationToken cancellationToken)
        {
            var result = new AggregationPortionsOrderCodeMigrationResult();
            DbConnection connection = dataContext.Database.GetDbConnection();
            var shouldClose = connection.State != ConnectionState.Open;
            if (shouldClose)
            {
                await connection.OpenAsync(cancellationToken);
            }

            try
            {
                if (!await ObjectExistsAsync(connection, "table", "AggregationPortions", cancellationToken))
                {
                    return result;
                }

                if (!await ColumnExistsAsync(connection, "AggregationPortions", "OrderCode", cancellationToken))
                {
                    using DbCommand commandAddColumn = connection.CreateCommand();
                    // The column is nullable, so existing rows get NULL, which the update below
                    // then treats as still unfilled.
                    commandAddColumn.CommandText = "ALTER TABLE AggregationPortions ADD COLUMN OrderCode TEXT NULL";
                    await commandAddColumn.ExecuteNonQueryAsync(cancellationToken);
                    result.ColumnCreated = true;
                }

                using DbCommand updateCommand = connection.CreateCommand();
                // At position p of the first char(29) followed by '3103', the six characters from
                // p+5 must exist and contain no non-digit. OrderCode is then TP without those
                // eleven characters: with TP = 'AB' || char(29) || '3103001234' || 'CD', p is 3
                // and OrderCode becomes 'ABCD'. If there is no match, or if fewer than six digits
                // follow, OrderCode is a full copy of TP. Only the first occurrence is removed.
                updateCommand.CommandText = @"
UPDATE AggregationPortions
SET OrderCode = CASE
    WHEN instr(TP, char(29) || '3103') > 0
         AND length(substr(TP, instr(TP, char(29) || '3103') + 5, 6)) = 6
         AND substr(TP, instr(TP, char(29) || '3103') + 5, 6) NOT GLOB '*[^0-9]*'
    THEN substr(TP, 1, instr(TP, char(29) || '3103') - 1)
         || substr(TP, instr(TP, char(29) || '3103') + 11)
    ELSE TP
END
WHERE TP IS NOT NULL
  AND TP <> ''
  AND (OrderCode IS NULL OR OrderCode = '')";
                // The affected-row count of the UPDATE becomes UpdatedRows, and it is 0 when every
                // row already has an OrderCode.
                result.UpdatedRows = await updateCommand.ExecuteNonQueryAsync(cancellationToken);

                // IndexCreated is set only when this lookup found no index, even though the
                // statement also carries IF NOT EXISTS.
                if (!await ObjectExistsAsync(connection, "index", IndexName, cancellationToken))
                {
                    using DbCommand commandIndex = connection.CreateCommand();
                    commandIndex.CommandText = $"CREATE INDEX IF NOT EXISTS {IndexName} ON AggregationPortions (OrderCode)";
                    await commandIndex.ExecuteNonQueryAsync(cancellationToken);
                    result.IndexCreated = true;
                }

                return result;
            }
            finally
            {
                if (shouldClose)
                {
                    connection.Close();
                }
            }
        }

        private static async Task<bool> ColumnExistsAsync(
            DbConnection connection,
            string tableName,
            string columnName,
            CancellationToken cancellationToken)
        {
            using DbCommand command = connection.CreateCommand();
            command.CommandText = "SELECT COUNT(*) FROM pragma_table_info(@table) WHERE name = @name";

            DbParameter parameterTable = command.CreateParameter();
            parameterTable.ParameterName = "@table";
            parameterTable.Value = tableName;
            command.Parameters.Add(parameterTable);

            DbParameter parameterName = command.CreateParameter();
            parameterName.ParameterName = "@name";
            parameterName.Value = columnName;
            command.Parameters.Add(parameterName);

            var result = Convert.ToInt32(await command.ExecuteScalarAsync(cancellationToken));
            return result > 0;
        }

        private static async Task<bool> ObjectExistsAsync(
            DbConnection connection,
            string type,
            string name,
            CancellationToken cancellationToken)
        {
            using DbCommand command = connection.CreateCommand();
            // sqlite_master lists every schema object with its type, such as 'table' or 'index',
            // and its name. Both are compared exactly as passed.
            command.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type = @type AND name = @name";

            DbParameter parameterType = command.CreateParameter();
            parameterType.ParameterName = "@type";
            parameterType.Value = type;
            command.Parameters.Add(parameterType);

            DbParameter parameterName = command.CreateParameter();
            parameterName.ParameterName = "@name";
            parameterName.Value = name;
            command.Parameters.Add(parameterName);

            var result = Convert.ToInt32(await command.ExecuteScalarAsync(cancellationToken));
            return result > 0;
        }
    }
}
