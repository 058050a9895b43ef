/*
 * Saves a pallet whose portions carry the sample codes, then rolls the database back to an older
 * layout. It drops the LastPrintedMarkingCodes table, the OrderCode index and the OrderCode
 * column. The schema helper must report that a migration is needed, and the start-up database
 * initialisation must clear that need. Every row's stored OrderCode must then equal what
 * MarkingCodeWeightHelper.ToOrderCode computes for the same TP. A final add and cancel of a
 * portion shows the aggregation service still works on the upgraded database.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SimplePacking.Model.Common.Services;
using SimplePacking.Model.Common.Services.Aggregation;
using SimplePacking.Model.Common.Services.Aggregation.Models;
using SimplePacking.Model.Common.Services.ApplicationData;
using SimplePacking.Model.Common.Services.HonestSign.Utilisation;
using Xunit;

namespace SimplePacking.Tests.Common
{
    public class OrderCodeMigrationTests
    {
        private static readonly string[] Codes =
        {
            "AB\u001D3103001250XY", "AB\u001D310300125", "AB\u001D31030012a0XY", "PLAIN", "X\u001D3103123456",
        };

        [Fact]
        public async Task TheStartUpgradesAnOlderDatabaseWithTheSameRuleAsToOrderCodeAndItTakesPortions()
        {
            using var host = new TestHost();
            await host.Get<IAggregationService>().SavePalletsAsync(new[] { new AggregationPallet { TPIC = "P", AggregationBoxes = { new AggregationBox { TPIC = "B",
                AggregationPortions = Codes.Select(code => new AggregationPortion { TP = code }).ToList() } } } }, default);
            using var context = new StatisticsDataContext(host.ApplicationData);
            // Raw SQL rebuilds the older layout under the data already saved, so the upgrade has
            // to fill OrderCode for existing rows.
            context.Database.ExecuteSqlRaw("DROP TABLE LastPrintedMarkingCodes; DROP INDEX IX_AggregationPortions_OrderCode; ALTER TABLE AggregationPortions DROP COLUMN OrderCode");

            Assert.True(await AggregationPortionsOrderCodeSchema.IsMigrationRequiredAsync(context, default));
            await CommonServicesRegistration.InitializeDatabasesAsync(host.ApplicationData, default);
            Assert.False(await AggregationPortionsOrderCodeSchema.IsMigrationRequiredAsync(context, default));

            var connection = context.Database.GetDbConnection();
            connection.Open();
            foreach (var code in Codes)
            {
                using var command = connection.CreateCommand();
                command.CommandText = "SELECT OrderCode FROM AggregationPortions WHERE TP = @tp";
                var parameter = command.CreateParameter();
                parameter.ParameterName = "@tp";
                parameter.Value = code;
                command.Parameters.Add(parameter);
                // Comparing against the C# helper for every code, malformed ones included, keeps
                // the database upgrade and the helper to one rule.
                Assert.Equal(MarkingCodeWeightHelper.ToOrderCode(code), (string)command.ExecuteScalar());
            }
            Assert.Equal("ABXY", MarkingCodeWeightHelper.ToOrderCode(Codes[0]));

            var service = host.Get<IAggregationService>();
            // A portion added in Single mode on the upgraded schema must be cancellable, and the
            // cancel returns a non-null result.
            await service.AddPortionAsync(new AddAggregationPortionRequest { PackingMode = AggregationPackingMode.Single, Tp = "0104600000000001215abc", Gtin = "04600000000001" }, default);
            Assert.NotNull(await service.CancelPortionAsync(AggregationPackingMode.Single, default));
        }
    }
}
