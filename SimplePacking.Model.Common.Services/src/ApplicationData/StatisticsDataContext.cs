/*
 * Entity Framework context over a SQLite file. The IApplicationData constructor points it at
 * Statistics.db in the application directory, while the string constructor accepts any connection
 * string. OnConfiguring applies that string every time a context is configured. OnModelCreating
 * adds an index on the portions' order code and makes TP non-nullable.
 */
using System.IO;
using Microsoft.EntityFrameworkCore;
using SimplePacking.Model.Common.Services.Aggregation.Models;
using SimplePacking.Model.Common.Services.HonestSign.Models;

namespace SimplePacking.Model.Common.Services.ApplicationData
{
    /// <summary>
    /// The statistics database (Statistics.db): pallets hold boxes, boxes hold portions.
    /// </summary>
    public class StatisticsDataContext : DbContext
    {
        private readonly string _connectionString;

        /// <summary>
        /// With ApplicationDirectory set to D:\data, the connection string becomes Data
        /// Source=D:\data\Statistics.db.
        /// </summary>
        public StatisticsDataContext(IApplicationData applicationData)
            : this("Data Source=" + DatabasePath(applicationData, "Statistics.db"))
        {
        }

        public StatisticsDataContext(string connectionString)
        {
            _connectionString = connectionString;
        }

        public DbSet<AggregationPallet> AggregationPallets { get; set; }
        public DbSet<AggregationBox> AggregationBoxes { get; set; }
        public DbSet<AggregationPortion> AggregationPortions { get; set; }
        /// <summary>
        /// Startup also creates this table with raw SQL, so files made before the table existed
        /// still get it.
        /// </summary>
        public DbSet<LastPrintedMarkingCode> LastPrintedMarkingCodes { get; set; }

        internal static string DatabasePath(IApplicationData applicationData, string fileName)
            => Path.Combine(applicationData.ApplicationDirectory, fileName);

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
            => optionsBuilder.UseSqlite(_connectionString);

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<AggregationPortion>().HasIndex(p => p.OrderCode);
            modelBuilder.Entity<AggregationPortion>().Property(p => p.TP).IsRequired();
        }
    }
}
