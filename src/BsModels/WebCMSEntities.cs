/*
 * Opens the BsModels database as an Entity Framework Core context, where each DbSet maps one
 * table. OnConfiguring passes the options builder and the setting name BsSqlConnStr to
 * Models.WebCMSEntities.Configure, and OnModelCreating passes the model builder to
 * Models.WebCMSEntities.KeyLookupTables. The CashModels and LannorelModels contexts call the same
 * two helpers, so the three differ only in their sets and their setting name.
 */
using Microsoft.EntityFrameworkCore;

namespace MySystem.BsModels
{
    /// <summary>
    /// The BsModels database, on the connection string in the BsSqlConnStr setting.
    /// </summary>
    public class WebCMSEntities : DbContext
    {
        public virtual DbSet<Advertisment> Advertisment { get; set; }
        public virtual DbSet<Col> Col { get; set; }
        public virtual DbSet<MenuRight> MenuRight { get; set; }
        public virtual DbSet<MsgBlackList> MsgBlackList { get; set; }
        public virtual DbSet<MsgPlacardRead> MsgPlacardRead { get; set; }
        public virtual DbSet<MsgPush> MsgPush { get; set; }
        public virtual DbSet<MsgTemplate> MsgTemplate { get; set; }
        public virtual DbSet<OperateLog> OperateLog { get; set; }
        public virtual DbSet<OperateRightList> OperateRightList { get; set; }
        public virtual DbSet<PageInfo> PageInfo { get; set; }
        public virtual DbSet<PublicAccountSet> PublicAccountSet { get; set; }
        /// <summary>
        /// This set uses BsModels.RightDic, the subclass of SpModels.RightDic that adds OtherRight,
        /// so its rows carry that extra column.
        /// </summary>
        public virtual DbSet<RightDic> RightDic { get; set; }
        public virtual DbSet<SysAdmin> SysAdmin { get; set; }
        public virtual DbSet<SysAdminRole> SysAdminRole { get; set; }
        public virtual DbSet<SysLog> SysLog { get; set; }
        public virtual DbSet<SystemSet> SystemSet { get; set; }
        public virtual DbSet<UploadParams> UploadParams { get; set; }

        /// <summary>
        /// EF Core calls this for each context instance, so the connection is picked from the
        /// BsSqlConnStr setting every time a context is created.
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            Models.WebCMSEntities.Configure(optionsBuilder, "BsSqlConnStr");
        }

        /// <summary>
        /// Keys and table mapping are left to the shared KeyLookupTables, so a set added above is
        /// keyed there and not here.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            Models.WebCMSEntities.KeyLookupTables(modelBuilder);
        }
    }
}
