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
        public virtual DbSet<TradeFluxRecord> TradeFluxRecord { get; set; }
        public virtual DbSet<ProfitRecord> ProfitRecord { get; set; }
        public virtual DbSet<KqMerchant> KqMerchant { get; set; }
        public virtual DbSet<KssMerchant> KssMerchant { get; set; }
        public virtual DbSet<KqTradeCallBack> KqTradeCallBack { get; set; }
        public virtual DbSet<KqTradeFlux> KqTradeFlux { get; set; }
        public virtual DbSet<KssStageRwd> KssStageRwd { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            Models.WebCMSEntities.Configure(optionsBuilder, "SpSqlConnStr");
        }

        /// <summary>
        /// The channel tables have no Id: each is keyed by its channel key (a merchant by MerNo, the
        /// first column, through KeyLookupTables).
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<KqTradeCallBack>().HasKey(m => m.TradeReferNo);
            modelBuilder.Entity<KqTradeFlux>().HasKey(m => m.KqTradeSeq);
            modelBuilder.Entity<KssStageRwd>().HasKey(m => new { m.MerNo, m.ActNo, m.MerStdStage });
            Models.WebCMSEntities.KeyLookupTables(modelBuilder);
        }
    }
}
