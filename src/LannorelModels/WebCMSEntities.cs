/*
 * Opens the LannorelModels database as an Entity Framework Core context. Its sets use the
 * LannorelModels entity types, which are empty subclasses of the Models types, so every table has
 * the same columns as in the main context. Only the connection differs: OnConfiguring reads the
 * LannorelSqlConnStr setting, and the model is built by the shared KeyLookupTables.
 */
using Microsoft.EntityFrameworkCore;

namespace MySystem.LannorelModels
{
    /// <summary>
    /// The LannorelModels database, on the connection string in the LannorelSqlConnStr setting.
    /// </summary>
    public class WebCMSEntities : DbContext
    {
        /// <summary>
        /// MachineForMerNo here is LannorelModels.MachineForMerNo, not Models.MachineForMerNo,
        /// which keeps this set's entity type apart from the main context's.
        /// </summary>
        public virtual DbSet<MachineForMerNo> MachineForMerNo { get; set; }
        public virtual DbSet<PosMachinesTwo> PosMachinesTwo { get; set; }
        public virtual DbSet<PosMerchantInfo> PosMerchantInfo { get; set; }
        public virtual DbSet<StoreForCode> StoreForCode { get; set; }
        public virtual DbSet<StoreForName> StoreForName { get; set; }
        public virtual DbSet<StoreHouse> StoreHouse { get; set; }
        public virtual DbSet<UserForMakerCode> UserForMakerCode { get; set; }
        public virtual DbSet<UserTradeDaySummary> UserTradeDaySummary { get; set; }
        public virtual DbSet<Users> Users { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            Models.WebCMSEntities.Configure(optionsBuilder, "LannorelSqlConnStr");
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            Models.WebCMSEntities.KeyLookupTables(modelBuilder);
        }
    }
}
