/*
 * Entity Framework Core context over a SQLite file whose path StatisticsDataContext.DatabasePath
 * builds from the application data. The services in this document create an instance per operation
 * and dispose it afterwards. The connection string is fixed in the constructor and applied in
 * OnConfiguring.
 */
using Microsoft.EntityFrameworkCore;
using SimplePacking.Model.Common.Services.ApplicationData;
using SimplePacking.Model.Common.Services.HonestSign.DeviceBalances;
using SimplePacking.Model.Common.Services.HonestSign.Models;
using SimplePacking.Model.Common.Services.HonestSign.Models.IssueOrders;
using SimplePacking.Model.Common.Services.ProductionTasks;

namespace SimplePacking.Model.Common.Services.HonestSign.DataContexts
{
    /// <summary>
    /// The Honest Sign database (HonestSign.db): issue orders, marking codes and device balances.
    /// </summary>
    public class HonestSignDataContext : DbContext
    {
        private readonly string _connectionString;

        public HonestSignDataContext(IApplicationData applicationData)
        {
            _connectionString = "Data Source=" + StatisticsDataContext.DatabasePath(applicationData, "HonestSign.db");
        }

        public DbSet<DeviceGtinBalanceSnapshot> DeviceGtinBalanceSnapshots { get; set; }
        public DbSet<DeviceGtinWatchSettings> DeviceGtinWatchSettings { get; set; }
        public DbSet<Device> Devices { get; set; }
        public DbSet<ProductData> ProductDatas { get; set; }
        public DbSet<IssueOrder> IssueOrders { get; set; }
        public DbSet<Code> Codes { get; set; }
        public DbSet<ProductionTask> ProductionTasks { get; set; }
        public DbSet<PuttingIntoCirculation> PuttingIntoCirculations { get; set; }
        public DbSet<ProductionTaskLine> ProductionTaskLines { get; set; }

        /// <summary>
        /// No options are passed in, so every instance configures SQLite from the connection string
        /// set in the constructor.
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
            => optionsBuilder.UseSqlite(_connectionString);

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Status is an owned type, so ApiName, IsClosed and IsError are stored in the order's
            // own row; the in-flight query filters on them in SQL.
            modelBuilder.Entity<IssueOrder>().OwnsOne(o => o.Status);
            modelBuilder.Entity<PuttingIntoCirculation>().OwnsOne(d => d.Status);
            // A non-unique index on Value serves the exact-value lookups in MarkingCodesService.
            modelBuilder.Entity<Code>().HasIndex(c => c.Value);
        }
    }
}
