using Microsoft.EntityFrameworkCore;

namespace MySystem.SpModels
{
    /// <summary>
    /// The SpModels database, on the connection string in the SpSqlConnStr setting.
    /// </summary>
    public class WebCMSEntities : DbContext
    {
        public virtual DbSet<ActivateRecord> ActivateRecord { get; set; }
        public virtual DbSet<BindRecord> BindRecord { get; set; }
        public virtual DbSet<Merchants> Merchants { get; set; }
        public virtual DbSet<TradeRecord> TradeRecord { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            Models.WebCMSEntities.Configure(optionsBuilder, "SpSqlConnStr");
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            Models.WebCMSEntities.KeyLookupTables(modelBuilder);
        }
    }
}
