using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SimplePacking.Model.Common.Services.Aggregation;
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
        public async Task MigratesAnOlderDatabaseWithTheSameRuleAsToOrderCode()
        {
            using var host = new TestHost();
            var file = System.IO.Path.Combine(host.Directory, "old.db");
            using var context = new StatisticsDataContext("Data Source=" + file);
            context.Database.ExecuteSqlRaw("CREATE TABLE AggregationPortions (AggregationPortionId INTEGER PRIMARY KEY, TP TEXT NOT NULL)");
            foreach (var code in Codes)
                context.Database.ExecuteSqlInterpolated($"INSERT INTO AggregationPortions (TP) VALUES ({code})");

            Assert.True(await AggregationPortionsOrderCodeSchema.IsMigrationRequiredAsync(context, default));
            var result = await AggregationPortionsOrderCodeSchema.MigrateAsync(context, default);
            Assert.Equal((5, true, true), (result.UpdatedRows, result.ColumnCreated, result.IndexCreated));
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
                Assert.Equal(MarkingCodeWeightHelper.ToOrderCode(code), (string)command.ExecuteScalar());
            }
            Assert.Equal("ABXY", MarkingCodeWeightHelper.ToOrderCode(Codes[0]));
        }
    }
}
