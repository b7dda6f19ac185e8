/*
 * Exposes eighteen tables as sets, each of an entity that subclasses the Models type of the same
 * name. The connection and the keys come from Models.WebCMSEntities' shared static helpers, so
 * this context differs from the SpModels one only in its setting name and in having no keys of its
 * own.
 */
using Microsoft.EntityFrameworkCore;

namespace MySystem.PxcModels
{
    /// <summary>
    /// The PxcModels database, on the connection string in the Pxc1SqlConnStr setting.
    /// </summary>
    public class WebCMSEntities : DbContext
    {
        /// <summary>
        /// Each entity here adds no members to its Models base, so rows read through these sets
        /// carry exactly the Models columns.
        /// </summary>
        public virtual DbSet<ConsumerOrderForNo> ConsumerOrderForNo { get; set; }
        public virtual DbSet<ConsumerOrders> ConsumerOrders { get; set; }
        public virtual DbSet<MachineForMerNo> MachineForMerNo { get; set; }
        public virtual DbSet<MachineForSnNo> MachineForSnNo { get; set; }
        public virtual DbSet<MerchantAddInfo> MerchantAddInfo { get; set; }
        public virtual DbSet<MerchantInfo> MerchantInfo { get; set; }
        public virtual DbSet<OrderForNo> OrderForNo { get; set; }
        public virtual DbSet<OrderProduct> OrderProduct { get; set; }
        public virtual DbSet<Orders> Orders { get; set; }
        public virtual DbSet<PosCouponForUser> PosCouponForUser { get; set; }
        public virtual DbSet<PosCouponOrders> PosCouponOrders { get; set; }
        public virtual DbSet<PosCoupons> PosCoupons { get; set; }
        public virtual DbSet<PosMachinesTwo> PosMachinesTwo { get; set; }
        public virtual DbSet<PosMerchantInfo> PosMerchantInfo { get; set; }
        public virtual DbSet<UserAccount> UserAccount { get; set; }
        public virtual DbSet<UserAccountRecord> UserAccountRecord { get; set; }
        public virtual DbSet<UserMachineData> UserMachineData { get; set; }
        public virtual DbSet<Users> Users { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // The SpModels context calls this same helper with SpSqlConnStr, so a change inside
            // Configure reaches both databases.
            Models.WebCMSEntities.Configure(optionsBuilder, "Pxc1SqlConnStr");
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Every key here comes from KeyLookupTables; the SpModels context adds its own HasKey
            // calls before the same helper.
            Models.WebCMSEntities.KeyLookupTables(modelBuilder);
        }
    }
}
