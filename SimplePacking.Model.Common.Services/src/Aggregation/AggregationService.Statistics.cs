/*
 * Keeps the statistics store of pallets, boxes and portions, using the fields _applicationData and
 * _logger. It can merge another SQLite statistics file into the store: the file's schema is
 * checked first, then its portions are filtered and renumbered. It can also delete portions with a
 * blank TP, along with the boxes and pallets this leaves empty. Other methods count unclosed
 * items, map the pallets of one packing mode into a DTO tree, and check the newest open pallet for
 * Honest Sign codes. Export copies the whole store to a file and then empties it. Each method
 * opens and disposes its own StatisticsDataContext; merge, cleanup and export turn exceptions into
 * failed results.
 */
extern alias LinqAsync;
using FluentResults;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Logging;
using SimplePacking.Model.Common.Services.Aggregation.Models;
using SimplePacking.Model.Common.Services.ApplicationData;
using SimplePacking.Model.Common.Services.HonestSign.Utilisation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LinqAsync::System.Linq;

namespace SimplePacking.Model.Common.Services.Aggregation;

internal partial class AggregationService : IAggregationService
{
    /// <summary>
    /// The result counts added portions, portions skipped for a blank TP and portions skipped as
    /// duplicates. Only portions that pass the filters reach the target, under fresh ids above the
    /// target's current maxima.
    /// </summary>
    public async Task< Result< MergeStatisticsResult>> MergeAsync( string file, CancellationToken cancellationToken)
    {
        try
        {
            // The builder quotes the path if needed, so characters such as ';' in the file name
            // cannot break the connection string.
            string sourceConnectionString = new SqliteConnectionStringBuilder { DataSource = file }.ToString();
            // This must run before anything is read, so that a foreign file fails with a clear
            // message. When the order-code migration is needed, it writes into the source file
            // itself.
            await EnsureStatisticsSchemaCompatibleAsync( sourceConnectionString, cancellationToken);

            using ( var sourceDataContext = new StatisticsDataContext( sourceConnectionString))
            {
                using (var targetDataContext = new StatisticsDataContext( _applicationData))
                {
                    // Loading untracked detaches the whole tree from the source context, so
                    // AddRangeAsync can later insert it into the target as new rows. Both Include
                    // levels are needed, or the boxes and portions would be missing.
                    var sourcePallets = await sourceDataContext.AggregationPallets
                        .AsNoTracking()
                        .Include( p => p.AggregationBoxes)
                        .ThenInclude( b => b.AggregationPortions)
                        .ToListAsync( cancellationToken);

                    // Дубликат — непустой TP, чей код заказа совпадает с уже существующим или
                    // встретившимся ранее в самом присоединяемом файле.
                    var existingOrderCodes = new HashSet< string>( StringComparer.Ordinal);
                    // Duplicates are compared by the ordinal ToOrderCode value, not by the raw TP.
                    // A TP whose order code comes out blank is never put in the set, so it can
                    // never match anything.
                    foreach (string tp in await targetDataContext.AggregationPortions
                        .AsNoTracking()
                        .Where( p => p.TP != null && p.TP != "")
                        .Select( p => p.TP)
                        .ToListAsync( cancellationToken))
                    {
                        string orderCode = MarkingCodeWeightHelper.ToOrderCode( tp);
                        if ( ! string.IsNullOrWhiteSpace( orderCode))
                            existingOrderCodes.Add( orderCode);
                    }

                    var mergeResult = new MergeStatisticsResult();
                    foreach (var pallet in sourcePallets)
                    {
                        foreach (var box in pallet.AggregationBoxes.ToList())
                        {
                            var keptPortions = new List< AggregationPortion>( box.AggregationPortions.Count);
                            foreach (var portion in box.AggregationPortions)
                            {
                                // в статистике хранятся только коды Честного знака (TP непустой)
                                if (string.IsNullOrWhiteSpace( portion.TP))
                                {
                                    mergeResult.SkippedNonHonestSignPortions++;
                                    continue;
                                }

                                // HashSet.Add both checks and records, so a code already in the
                                // target, or seen earlier in this file, is skipped. For example,
                                // source TPs giving codes A, A and B, with A already in the
                                // target: both A portions are skipped and B is added. A blank
                                // order code is always kept and uncounted.
                                string orderCode = MarkingCodeWeightHelper.ToOrderCode( portion.TP);
                                if ( string.IsNullOrWhiteSpace( orderCode) || existingOrderCodes.Add( orderCode))
                                {
                                    // The portion leaves the source untouched, so its display
                                    // fields are filled in before the insert.
                                    MarkDocumentDisplaysAsAbsentIfUnset( portion);
                                    keptPortions.Add( portion);
                                    mergeResult.AddedPortions++;
                                }
                                else
                                    mergeResult.SkippedDuplicatePortions++;
                            }
                            box.AggregationPortions = keptPortions;
                        }
                        pallet.AggregationBoxes = pallet.AggregationBoxes
                            .Where( b => b.AggregationPortions.Count > 0)
                            .ToList();
                    }

                    // MaxAsync throws on an empty sequence, so an empty table keeps 0 and the ids
                    // start at 1. AsAsyncEnumerable makes the maximum be computed on the client,
                    // through the aliased async LINQ, over every row.
                    int maxPalletId = 0;
                    if (targetDataContext.AggregationPallets.Count() != 0)
                        maxPalletId = await targetDataContext.AggregationPallets
                            .AsAsyncEnumerable()
                            .MaxAsync( p => p.AggregationPalletId, cancellationToken);

                    int maxBoxId = 0;
                    if (targetDataContext.AggregationBoxes.Count() != 0)
                        maxBoxId = await targetDataContext.AggregationBoxes
                            .AsAsyncEnumerable()
                            .MaxAsync( b => b.AggregationBoxId, cancellationToken);

                    int maxPortionId = 0;
                    if (targetDataContext.AggregationPortions.Count() != 0)
                        maxPortionId = await targetDataContext.AggregationPortions
                            .AsAsyncEnumerable()
                            .MaxAsync( p => p.AggregationPortionId, cancellationToken);

                    var palletsToAdd = new List< AggregationPallet>();
                    // The ids carry on from the maxima, across all pallets of the merge. For
                    // example, with maxBoxId 10, a pallet with two boxes gets boxes 11 and 12, and
                    // their portions take the ids that follow maxPortionId one by one. The
                    // source's own ids are discarded, so they cannot collide with the target's.
                    foreach (var sourcePallet in sourcePallets.Where( p => p.AggregationBoxes.Count > 0))
                    {
                        sourcePallet.AggregationPalletId = ++maxPalletId;
                        foreach (var box in sourcePallet.AggregationBoxes)
                        {
                            box.AggregationBoxId = ++maxBoxId;
                            foreach (var portion in box.AggregationPortions)
                                portion.AggregationPortionId = ++maxPortionId;
                        }
                        palletsToAdd.Add( sourcePallet);
                    }

                    // A single SaveChangesAsync sends the whole batch; when nothing survived
                    // filtering, the target is not touched at all.
                    if (palletsToAdd.Count > 0)
                    {
                        await targetDataContext.AddRangeAsync( palletsToAdd, cancellationToken);
                        await targetDataContext.SaveChangesAsync( cancellationToken);
                    }

                    return Result.Ok( mergeResult);
                }
            }
        }
        catch (Exception ex)
        {
            // Only the message goes into the failed result; counts gathered before the failure are
            // lost.
            _logger.LogError( ex, ex.Message);
            return Result.Fail( ex.Message);
        }
    }

    /// <summary>
    /// Throws when the file lacks a table or column of the statistics model; a file made before
    /// OrderCode existed is upgraded by the order-code migration first.
    /// </summary>
    private static async Task EnsureStatisticsSchemaCompatibleAsync( string sourceConnectionString, CancellationToken cancellationToken)
    {
        using (var dataContext = new StatisticsDataContext( sourceConnectionString))
        {
            var connection = dataContext.Database.GetDbConnection();
            await connection.OpenAsync( cancellationToken);
            foreach (var entityType in new[] { typeof( AggregationPallet), typeof( AggregationBox), typeof( AggregationPortion) }.Select( dataContext.Model.FindEntityType))
            {
                using var command = connection.CreateCommand();
                command.CommandText = "SELECT name FROM pragma_table_info(@table)";
                var parameter = command.CreateParameter();
                parameter.ParameterName = "@table";
                parameter.Value = entityType.GetTableName();
                command.Parameters.Add( parameter);
                var columns = new HashSet< string>( StringComparer.OrdinalIgnoreCase);
                using (var reader = await command.ExecuteReaderAsync( cancellationToken))
                    while (await reader.ReadAsync( cancellationToken))
                        columns.Add( reader.GetString( 0));

                // Column names are compared case-insensitively. OrderCode is only excused when the
                // table exists, so it can be migrated in afterwards. A missing table reports every
                // column, including OrderCode.
                var missing = entityType.GetProperties().Select( p => p.GetColumnName())
                    .Where( c => ! columns.Contains( c) && ! ( columns.Count > 0 && c == nameof( AggregationPortion.OrderCode)))
                    .ToList();
                if (missing.Count > 0)
                    throw new InvalidOperationException( $"Incompatible statistics file: {entityType.GetTableName()} lacks {string.Join( ", ", missing)}");
            }

            // The migration runs only after all three tables have passed the check.
            if (await AggregationPortionsOrderCodeSchema.IsMigrationRequiredAsync( dataContext, cancellationToken))
                await AggregationPortionsOrderCodeSchema.MigrateAsync( dataContext, cancellationToken);
        }
    }

    /// <summary>
    /// Three deletes run in order in one transaction: blank portions, then boxes with no portions,
    /// then pallets with no boxes. The order matters, because each delete can only see what the one
    /// before it emptied. Boxes and pallets that were already empty are removed as well. If any
    /// step throws, disposing the uncommitted transaction rolls all of it back.
    /// </summary>
    public async Task< Result< NonHonestSignStatisticsCleanupResult>> CleanupNonHonestSignStatisticsAsync(
        CancellationToken cancellationToken)
    {
        try
        {
            using (var dataContext = new StatisticsDataContext( _applicationData))
            {
                using (var transaction = await dataContext.Database.BeginTransactionAsync( cancellationToken))
                {
                    // SQLite TRIM strips only spaces, so tabs, LF and CR are removed first.
                    // COALESCE makes a NULL TP count as blank. For example, TP ' \t\r\n' becomes '
                    // ', then '', with length 0, so the portion is deleted.
                    var result = new NonHonestSignStatisticsCleanupResult
                    {
                        DeletedPortions = await dataContext.Database.ExecuteSqlRawAsync(
                            @"DELETE FROM AggregationPortions
                              WHERE LENGTH(
                                  TRIM(
                                      REPLACE(REPLACE(REPLACE(COALESCE(TP, ''), CHAR(9), ''), CHAR(10), ''), CHAR(13), '')
                                  )
                              ) = 0",
                            cancellationToken)
                    };

                    result.DeletedBoxes = await dataContext.Database.ExecuteSqlRawAsync(
                        @"DELETE FROM AggregationBoxes
                          WHERE NOT EXISTS (
                              SELECT 1 FROM AggregationPortions
                              WHERE AggregationPortions.AggregationBoxId = AggregationBoxes.AggregationBoxId
                          )",
                        cancellationToken);

                    result.DeletedPallets = await dataContext.Database.ExecuteSqlRawAsync(
                        @"DELETE FROM AggregationPallets
                          WHERE NOT EXISTS (
                              SELECT 1 FROM AggregationBoxes
                              WHERE AggregationBoxes.AggregationPalletId = AggregationPallets.AggregationPalletId
                          )",
                        cancellationToken);

                    await transaction.CommitAsync( cancellationToken);
                    _logger.LogInformation(
                        "HS-only statistics cleanup completed. Portions={Portions}, Boxes={Boxes}, Pallets={Pallets}",
                        result.DeletedPortions, result.DeletedBoxes, result.DeletedPallets);
                    return Result.Ok( result);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError( ex, "HS-only statistics cleanup failed");
            return Result.Fail( ex.Message);
        }
    }

    /// <summary>
    /// Only null is replaced. Values that are already set, including empty strings, are kept.
    /// </summary>
    private static void MarkDocumentDisplaysAsAbsentIfUnset(AggregationPortion portion)
    {
        if (portion.UtilisationDisplay == null)
            portion.UtilisationDisplay = string.Empty;
        if (portion.CirculationDisplay == null)
            portion.CirculationDisplay = string.Empty;
    }

    /// <summary>
    /// AsQueryable picks EF's CountAsync over the one from the aliased async LINQ, since a DbSet is
    /// both queryable and async-enumerable. The two counts run one after the other on the same
    /// context.
    /// </summary>
    public async Task< UnclosedAggregationInfo> GetUnclosedAggregationInfoAsync( CancellationToken cancellationToken)
    {
        using (var dataContext = new StatisticsDataContext( _applicationData))
        {
            return new UnclosedAggregationInfo
            {
                UnclosedPalletsCount = await dataContext.AggregationPallets.AsQueryable()
                    .CountAsync( p => ! p.IsClosed, cancellationToken),
                UnclosedBoxesCount = await dataContext.AggregationBoxes.AsQueryable()
                    .CountAsync( b => ! b.IsClosed, cancellationToken),
            };
        }
    }

    /// <summary>
    /// Every pallet stored with this mode is loaded, whether closed or open, oldest first. The enum
    /// is cast to byte to match the PackingMode column in the query.
    /// </summary>
    public async Task< OpenAggregationTreeDto> GetTreeDtoAsync(
        AggregationPackingMode packingMode,
        CancellationToken cancellationToken)
    {
        byte mode = (byte)packingMode;
        using (var dataContext = new StatisticsDataContext( _applicationData))
        {
            var pallets = await dataContext.AggregationPallets
                .AsNoTracking()
                .Include( p => p.AggregationBoxes)
                .ThenInclude( b => b.AggregationPortions)
                .Where( p => p.PackingMode == mode)
                .OrderBy( p => p.DateTime)
                .ToListAsync( cancellationToken);

            return new OpenAggregationTreeDto
            {
                PackingMode = packingMode,
                Pallets = pallets.Select( MapPalletDto).ToList(),
            };
        }
    }

    /// <summary>
    /// Null navigation collections map to empty lists. Boxes, and the portions inside each box, are
    /// sorted by DateTime like the pallets.
    /// </summary>
    private static AggregationPalletDto MapPalletDto( AggregationPallet pallet)
    {
        return new AggregationPalletDto
        {
            AggregationPalletId = pallet.AggregationPalletId,
            Tpic = pallet.TPIC,
            IsClosed = pallet.IsClosed,
            DateTime = pallet.DateTime,
            Boxes = (pallet.AggregationBoxes ?? new List< AggregationBox>())
                .OrderBy( b => b.DateTime)
                .Select( MapBoxDto)
                .ToList(),
        };
    }

    private static AggregationBoxDto MapBoxDto( AggregationBox box)
    {
        return new AggregationBoxDto
        {
            AggregationBoxId = box.AggregationBoxId,
            Tpic = box.TPIC,
            IsClosed = box.IsClosed,
            DateTime = box.DateTime,
            Portions = (box.AggregationPortions ?? new List< AggregationPortion>())
                .OrderBy( p => p.DateTime)
                .Select( p => new AggregationPortionDto
                {
                    AggregationPortionId = p.AggregationPortionId,
                    Name = p.Name,
                    Gtin = p.GTIN,
                    Tp = p.TP,
                    GrossWeight = p.GrossWeight,
                    NetWeight = p.NetWeight,
                    DateTime = p.DateTime,
                })
                .ToList(),
        };
    }

    /// <summary>
    /// Only the most recent unclosed pallet of this mode is inspected. The method returns false
    /// when there is none, and true when any portion in any of its boxes has a non-blank TP.
    /// </summary>
    public async Task< bool> OpenTreeHasHonestSignPortionsAsync(
        AggregationPackingMode packingMode,
        CancellationToken cancellationToken)
    {
        byte mode = (byte)packingMode;
        using (var dataContext = new StatisticsDataContext( _applicationData))
        {
            var pallet = await dataContext.AggregationPallets
                .AsNoTracking()
                .Include( p => p.AggregationBoxes)
                .ThenInclude( b => b.AggregationPortions)
                .Where( p => ! p.IsClosed && p.PackingMode == mode)
                .OrderByDescending( p => p.DateTime)
                .FirstOrDefaultAsync( cancellationToken);
            if (pallet == null)
                return false;
            return pallet.AggregationBoxes
                .SelectMany( b => b.AggregationPortions)
                .Any( p => ! string.IsNullOrWhiteSpace( p.TP));
        }
    }

    /// <summary>
    /// Returns Ok(false), writing no file, when the store holds no pallets. Otherwise it returns
    /// whether any pallet or box was unclosed; those items are exported and deleted like all the
    /// rest.
    /// </summary>
    public async Task< Result< bool>> ExportStatisticsAsync( string file, CancellationToken cancellationToken)
    {
        try
        {
            using (var dataContext = new StatisticsDataContext( _applicationData))
            {
                if (! await dataContext.AggregationPallets.AsQueryable().AnyAsync( cancellationToken))
                    return Result.Ok( false);

                // The check happens before the copy and the wipe, because afterwards nothing is
                // left to inspect.
                bool hadUnclosed = await dataContext.AggregationPallets.AsQueryable().AnyAsync( p => ! p.IsClosed, cancellationToken)
                    || await dataContext.AggregationBoxes.AsQueryable().AnyAsync( b => ! b.IsClosed, cancellationToken);
                // VACUUM INTO writes a compacted copy of the whole database, with the path bound
                // as a parameter. It fails if the file already exists and is not empty; in that
                // case the exception skips the deletes below, and the store stays intact.
                await dataContext.Database.ExecuteSqlRawAsync( "VACUUM INTO {0}", new object[] { file }, cancellationToken);

                // Children are deleted before parents, inside one transaction, so the wipe either
                // finishes completely or leaves the store unchanged.
                using (var transaction = await dataContext.Database.BeginTransactionAsync( cancellationToken))
                {
                    await dataContext.Database.ExecuteSqlRawAsync( "DELETE FROM AggregationPortions", cancellationToken);
                    await dataContext.Database.ExecuteSqlRawAsync( "DELETE FROM AggregationBoxes", cancellationToken);
                    await dataContext.Database.ExecuteSqlRawAsync( "DELETE FROM AggregationPallets", cancellationToken);
                    await transaction.CommitAsync( cancellationToken);
                }

                return Result.Ok( hadUnclosed);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError( ex, "Statistics export failed");
            // Unlike the other methods, this one wraps the exception itself in ExceptionalError
            // instead of keeping only its message.
            return Result.Fail( new ExceptionalError( ex));
        }
    }
}
