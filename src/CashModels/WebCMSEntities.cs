/*
 * Opens the CashModels database as an Entity Framework Core context with the UserIdentity and
 * WithdrawRecord sets, configured through the same Models.WebCMSEntities helpers as the other
 * contexts but on the CashSqlConnStr setting.
 */
using Microsoft.EntityFrameworkCore;

namespace MySystem.CashModels
{
    /// <summary>
    /// The CashModels database, on the connection string in the CashSqlConnStr setting.
    /// </summary>
    public class WebCMSEntities : DbContext
    {
        public virtual DbSet<UserIdentity> UserIdentity { get; set; }
        public virtual DbSet<WithdrawRecord> WithdrawRecord { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            Models.WebCMSEntities.Configure(optionsBuilder, "CashSqlConnStr");
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            Models.WebCMSEntities.KeyLookupTables(modelBuilder);
        }
    }
}
