/*
 * EF Core context for the main application database. Each DbSet exposes one table, and
 * OnConfiguring hands connection setup to the static Configure, which selects the MySQL provider
 * with a fixed MariaDB ServerVersion. When EF Core first builds the model, OnModelCreating calls
 * KeyLookupTables, which gives a primary key to any entity still keyless after convention-based
 * discovery. Configure, ServerVersion and KeyLookupTables are public statics, so another context
 * can reuse the same provider setup and key rule under a different setting name. OnConfiguring
 * runs for each new context instance. OnModelCreating runs once per context type, and its result
 * is cached.
 */
using Microsoft.EntityFrameworkCore;

namespace MySystem.Models
{
    /// <summary>
    /// The Models database, on the connection string in the SqlConnStr setting.
    /// </summary>
    public class WebCMSEntities : DbContext
    {
        /// <summary>
        /// Each DbSet registers its entity type in the model. No table mapping is configured, so EF
        /// Core names each table after its DbSet property, which here always matches the class
        /// name. EF Core assigns these properties when a context is constructed, so they are not
        /// null on a new instance. Being virtual, they can be overridden by a derived context.
        /// </summary>
        public virtual DbSet<ActiveReward> ActiveReward { get; set; }
        public virtual DbSet<ActivityEnrolRecord> ActivityEnrolRecord { get; set; }
        public virtual DbSet<ActivityInfo> ActivityInfo { get; set; }
        public virtual DbSet<ActivityPrizeDetail> ActivityPrizeDetail { get; set; }
        public virtual DbSet<AppBottomNavs> AppBottomNavs { get; set; }
        public virtual DbSet<AppVersion> AppVersion { get; set; }
        public virtual DbSet<AppVideo> AppVideo { get; set; }
        public virtual DbSet<AppVideoList> AppVideoList { get; set; }
        public virtual DbSet<BankInfo> BankInfo { get; set; }
        public virtual DbSet<Col> Col { get; set; }
        public virtual DbSet<ConsumerOpenIds> ConsumerOpenIds { get; set; }
        public virtual DbSet<ConsumerOrders> ConsumerOrders { get; set; }
        public virtual DbSet<ConsumerProfit> ConsumerProfit { get; set; }
        public virtual DbSet<Consumers> Consumers { get; set; }
        public virtual DbSet<CouponAssignRecords> CouponAssignRecords { get; set; }
        public virtual DbSet<Coupons> Coupons { get; set; }
        public virtual DbSet<CouponsForUser> CouponsForUser { get; set; }
        public virtual DbSet<CustomTagSet> CustomTagSet { get; set; }
        public virtual DbSet<ErpCompanys> ErpCompanys { get; set; }
        public virtual DbSet<FileUpdateInfo> FileUpdateInfo { get; set; }
        public virtual DbSet<FluxProfitDetail> FluxProfitDetail { get; set; }
        public virtual DbSet<FluxProfitSummary> FluxProfitSummary { get; set; }
        public virtual DbSet<HelpProfitAccountRecord> HelpProfitAccountRecord { get; set; }
        public virtual DbSet<HelpProfitExchange> HelpProfitExchange { get; set; }
        public virtual DbSet<HelpProfitExchangeDetail> HelpProfitExchangeDetail { get; set; }
        public virtual DbSet<HelpProfitMerTradeSummay> HelpProfitMerTradeSummay { get; set; }
        public virtual DbSet<HelpProfitMerchantForUser> HelpProfitMerchantForUser { get; set; }
        public virtual DbSet<HelpProfitRebateDetail> HelpProfitRebateDetail { get; set; }
        public virtual DbSet<HelpProfitReward> HelpProfitReward { get; set; }
        public virtual DbSet<IndexIconList> IndexIconList { get; set; }
        public virtual DbSet<KqProductBrand> KqProductBrand { get; set; }
        public virtual DbSet<KqProductOrgs> KqProductOrgs { get; set; }
        public virtual DbSet<KqProductRuleSet> KqProductRuleSet { get; set; }
        public virtual DbSet<KqProducts> KqProducts { get; set; }
        public virtual DbSet<LeaderAccountRecord> LeaderAccountRecord { get; set; }
        public virtual DbSet<MachineApply> MachineApply { get; set; }
        public virtual DbSet<MachineApplyDetail> MachineApplyDetail { get; set; }
        public virtual DbSet<MachineChange> MachineChange { get; set; }
        public virtual DbSet<MachineChangeDetail> MachineChangeDetail { get; set; }
        public virtual DbSet<MachineForMerNo> MachineForMerNo { get; set; }
        public virtual DbSet<MachineForSnNo> MachineForSnNo { get; set; }
        public virtual DbSet<MachineRenew> MachineRenew { get; set; }
        public virtual DbSet<MachineReturn> MachineReturn { get; set; }
        public virtual DbSet<MachineUnBind> MachineUnBind { get; set; }
        public virtual DbSet<MerchantAddInfo> MerchantAddInfo { get; set; }
        public virtual DbSet<MerchantAuth> MerchantAuth { get; set; }
        public virtual DbSet<MerchantClass> MerchantClass { get; set; }
        public virtual DbSet<MerchantCol> MerchantCol { get; set; }
        public virtual DbSet<MerchantComment> MerchantComment { get; set; }
        public virtual DbSet<MerchantDepositReturns> MerchantDepositReturns { get; set; }
        public virtual DbSet<MerchantForMobile> MerchantForMobile { get; set; }
        public virtual DbSet<MerchantForCode> MerchantForCode { get; set; }
        public virtual DbSet<MerchantForName> MerchantForName { get; set; }
        public virtual DbSet<StoreForName> StoreForName { get; set; }
        public virtual DbSet<UserForRealName> UserForRealName { get; set; }
        public virtual DbSet<MerchantInfo> MerchantInfo { get; set; }
        public virtual DbSet<MerchantParamSet> MerchantParamSet { get; set; }
        public virtual DbSet<MerchantRebateDetail> MerchantRebateDetail { get; set; }
        public virtual DbSet<Merchants> Merchants { get; set; }
        public virtual DbSet<MsgPersonal> MsgPersonal { get; set; }
        public virtual DbSet<MsgPlacard> MsgPlacard { get; set; }
        public virtual DbSet<MsgTemplate> MsgTemplate { get; set; }
        public virtual DbSet<OpenReward> OpenReward { get; set; }
        public virtual DbSet<OpenRewardDetail> OpenRewardDetail { get; set; }
        public virtual DbSet<OpenSnSnapshot> OpenSnSnapshot { get; set; }
        public virtual DbSet<OrderForNo> OrderForNo { get; set; }
        public virtual DbSet<OrderProduct> OrderProduct { get; set; }
        public virtual DbSet<OrderRefund> OrderRefund { get; set; }
        public virtual DbSet<OrderRefundReason> OrderRefundReason { get; set; }
        public virtual DbSet<Orders> Orders { get; set; }
        public virtual DbSet<PageUpdateInfo> PageUpdateInfo { get; set; }
        public virtual DbSet<PosCouponForUser> PosCouponForUser { get; set; }
        public virtual DbSet<PosCouponOrders> PosCouponOrders { get; set; }
        public virtual DbSet<PosCouponRecord> PosCouponRecord { get; set; }
        public virtual DbSet<PosCoupons> PosCoupons { get; set; }
        public virtual DbSet<PosMachines> PosMachines { get; set; }
        /// <summary>
        /// PosMachinesTwo carries the Status, BindingState and ActivationState columns whose values
        /// the enums in MySystem.Models.Status name.
        /// </summary>
        public virtual DbSet<PosMachinesTwo> PosMachinesTwo { get; set; }
        public virtual DbSet<PosMerchantInfo> PosMerchantInfo { get; set; }
        /// <summary>
        /// PreSendStockDetail.Status takes the values named by PreSendSnProcessStatus in
        /// MySystem.Models.Status.
        /// </summary>
        public virtual DbSet<PreSendStockDetail> PreSendStockDetail { get; set; }
        public virtual DbSet<ProductComment> ProductComment { get; set; }
        public virtual DbSet<ProductFareAreas> ProductFareAreas { get; set; }
        public virtual DbSet<ProductFareTemp> ProductFareTemp { get; set; }
        public virtual DbSet<ProductKeys> ProductKeys { get; set; }
        public virtual DbSet<ProductNorm> ProductNorm { get; set; }
        public virtual DbSet<ProductNormItem> ProductNormItem { get; set; }
        public virtual DbSet<ProductNormTemp> ProductNormTemp { get; set; }
        public virtual DbSet<Products> Products { get; set; }
        public virtual DbSet<ProfitObjectActivations> ProfitObjectActivations { get; set; }
        public virtual DbSet<ProfitObjectContinueFloors> ProfitObjectContinueFloors { get; set; }
        public virtual DbSet<ProfitObjectFloors> ProfitObjectFloors { get; set; }
        public virtual DbSet<ProfitObjectLevelKinds> ProfitObjectLevelKinds { get; set; }
        public virtual DbSet<ProfitObjectLevels> ProfitObjectLevels { get; set; }
        public virtual DbSet<ProfitObjects> ProfitObjects { get; set; }
        public virtual DbSet<ProfitObjectsActiveParams> ProfitObjectsActiveParams { get; set; }
        public virtual DbSet<ProfitObjectsActives> ProfitObjectsActives { get; set; }
        public virtual DbSet<ProfitObjectsRule> ProfitObjectsRule { get; set; }
        public virtual DbSet<ProfitObjectsRuleDetails> ProfitObjectsRuleDetails { get; set; }
        public virtual DbSet<ProfitReceiveRecord> ProfitReceiveRecord { get; set; }
        public virtual DbSet<ProfitReceives> ProfitReceives { get; set; }
        public virtual DbSet<ProfitRecord> ProfitRecord { get; set; }
        public virtual DbSet<ProfitRewardRecord> ProfitRewardRecord { get; set; }
        public virtual DbSet<ProfitSubsidyDetail> ProfitSubsidyDetail { get; set; }
        public virtual DbSet<PublicAccountSet> PublicAccountSet { get; set; }
        public virtual DbSet<PullNewAct> PullNewAct { get; set; }
        public virtual DbSet<PullNewDetail> PullNewDetail { get; set; }
        public virtual DbSet<PullnewSummary> PullnewSummary { get; set; }
        public virtual DbSet<SchoolMakerStudy> SchoolMakerStudy { get; set; }
        public virtual DbSet<SchoolMorningMeet> SchoolMorningMeet { get; set; }
        public virtual DbSet<ServiceCenter> ServiceCenter { get; set; }
        public virtual DbSet<SetMerchantTypeRecord> SetMerchantTypeRecord { get; set; }
        public virtual DbSet<SmallStoreHouse> SmallStoreHouse { get; set; }
        public virtual DbSet<StoreBalance> StoreBalance { get; set; }
        public virtual DbSet<StoreChangeHistory> StoreChangeHistory { get; set; }
        public virtual DbSet<StoreForCode> StoreForCode { get; set; }
        public virtual DbSet<StoreHouse> StoreHouse { get; set; }
        public virtual DbSet<StoreHouseAmountPromiss> StoreHouseAmountPromiss { get; set; }
        public virtual DbSet<StoreHouseAmountRecord> StoreHouseAmountRecord { get; set; }
        public virtual DbSet<StoreMachineApply> StoreMachineApply { get; set; }
        public virtual DbSet<StoreMallOrderSummary> StoreMallOrderSummary { get; set; }
        public virtual DbSet<StoreSnActivateSummary> StoreSnActivateSummary { get; set; }
        public virtual DbSet<StoreStockChange> StoreStockChange { get; set; }
        public virtual DbSet<StoreSwapSn> StoreSwapSn { get; set; }
        /// <summary>
        /// Typed as the MySystem.Models.SysAdmin subclass. BsModels.SysAdmin has no DbSet here, so
        /// EF Core maps the derived class on its own, with its inherited properties as columns, to
        /// the SysAdmin table.
        /// </summary>
        public virtual DbSet<SysAdmin> SysAdmin { get; set; }
        public virtual DbSet<SysRechargeRecord> SysRechargeRecord { get; set; }
        public virtual DbSet<SystemSet> SystemSet { get; set; }
        public virtual DbSet<TeamApply> TeamApply { get; set; }
        public virtual DbSet<TeamBlackList> TeamBlackList { get; set; }
        public virtual DbSet<TeamConfig> TeamConfig { get; set; }
        public virtual DbSet<TeamDayTop> TeamDayTop { get; set; }
        public virtual DbSet<TeamOfferApply> TeamOfferApply { get; set; }
        public virtual DbSet<TeamPersonDayTop> TeamPersonDayTop { get; set; }
        public virtual DbSet<TradeDaySummary> TradeDaySummary { get; set; }
        public virtual DbSet<TradeRecord> TradeRecord { get; set; }
        public virtual DbSet<UserAccount> UserAccount { get; set; }
        public virtual DbSet<UserAccountRecord> UserAccountRecord { get; set; }
        public virtual DbSet<UserAddress> UserAddress { get; set; }
        public virtual DbSet<UserAuthRecord> UserAuthRecord { get; set; }
        public virtual DbSet<UserBack> UserBack { get; set; }
        public virtual DbSet<UserBackKind> UserBackKind { get; set; }
        public virtual DbSet<UserBalanceTop> UserBalanceTop { get; set; }
        public virtual DbSet<UserCardForWeChat> UserCardForWeChat { get; set; }
        public virtual DbSet<UserCardRecord> UserCardRecord { get; set; }
        public virtual DbSet<UserCashRecord> UserCashRecord { get; set; }
        public virtual DbSet<UserCenterIconList> UserCenterIconList { get; set; }
        public virtual DbSet<UserData> UserData { get; set; }
        public virtual DbSet<UserForMakerCode> UserForMakerCode { get; set; }
        public virtual DbSet<UserGroup> UserGroup { get; set; }
        public virtual DbSet<UserLevelSet> UserLevelSet { get; set; }
        public virtual DbSet<UserLoginRecord> UserLoginRecord { get; set; }
        public virtual DbSet<UserMachineData> UserMachineData { get; set; }
        public virtual DbSet<UserProfit> UserProfit { get; set; }
        public virtual DbSet<UserProfitSet> UserProfitSet { get; set; }
        public virtual DbSet<UserProfitSubsidySummary> UserProfitSubsidySummary { get; set; }
        public virtual DbSet<UserRank> UserRank { get; set; }
        public virtual DbSet<UserRankWhite> UserRankWhite { get; set; }
        public virtual DbSet<UserRebateDetail> UserRebateDetail { get; set; }
        public virtual DbSet<UserSnActInfo> UserSnActInfo { get; set; }
        public virtual DbSet<UserSnDelayChange> UserSnDelayChange { get; set; }
        public virtual DbSet<UserStoreChange> UserStoreChange { get; set; }
        public virtual DbSet<UserSwapDetail> UserSwapDetail { get; set; }
        public virtual DbSet<UserSwapSummary> UserSwapSummary { get; set; }
        public virtual DbSet<UserSwapWhite> UserSwapWhite { get; set; }
        public virtual DbSet<UserTradeDaySummary> UserTradeDaySummary { get; set; }
        public virtual DbSet<UserTradeMonthSummary> UserTradeMonthSummary { get; set; }
        public virtual DbSet<Users> Users { get; set; }

        /// <summary>
        /// The class declares no constructor that takes options, so this override alone picks the
        /// provider and connection string. EF Core calls it each time a context instance is first
        /// used.
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // Routes through the shared Configure, so this context and any other caller differ
            // only in the setting name passed.
            Configure(optionsBuilder, "SqlConnStr");
        }

        /// <summary>
        /// Points a context at the MySQL database in the named setting.
        /// </summary>
        public static void Configure(DbContextOptionsBuilder optionsBuilder, string setting)
        {
            // The connection string is looked up on every call, using the name passed as setting.
            // Supplying ServerVersion directly means the provider generates SQL for that version
            // without first querying the server for its version.
            optionsBuilder.UseMySql(Library.ConfigurationManager.AppSettings[setting], ServerVersion);
        }

        /// <summary>
        /// One instance shared by every context that calls Configure. As a static readonly field it
        /// is initialised before its first read, so declaring it after Configure does no harm.
        /// Changing the version string changes which server features the provider assumes for all
        /// of those contexts.
        /// </summary>
        public static readonly ServerVersion ServerVersion = new MariaDbServerVersion("10.11");

        /// <summary>
        /// EF Core runs this while first building the model for this context type and caches the
        /// result, so KeyLookupTables is not repeated for later instances. The base DbContext
        /// version does nothing, so not calling it loses nothing.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // By this point EF Core conventions have already processed the DbSet types, so any
            // type with an Id property already has its key. Only types without one are still
            // keyless.
            KeyLookupTables(modelBuilder);
        }

        /// <summary>
        /// Lookup tables (MachineForMerNo, UserForMakerCode…) have no Id: their first column is the key.
        /// </summary>
        public static void KeyLookupTables(ModelBuilder modelBuilder)
        {
            // Walks every entity type in the model, not only those listed as DbSets, so any type
            // EF Core discovered another way is covered too.
            foreach (var entity in modelBuilder.Model.GetEntityTypes())
            {
                // FindPrimaryKey is null only when neither convention nor earlier configuration
                // set a key, for example on a class with no Id or <TypeName>Id property. Types
                // that already have a key are skipped and keep it.
                if (entity.FindPrimaryKey() == null)
                {
                    // Takes the first public property that reflection returns, inherited ones
                    // included, as the key column. An entity type with no public property would
                    // make the [0] index throw.
                    var first = entity.ClrType.GetProperties()[0];
                    // Marks that one property as a single-column primary key. Example: if the
                    // first property is a string code, two tracked rows with the same code cannot
                    // coexist in one context. A null code cannot be saved, because key properties
                    // are required.
                    modelBuilder.Entity(entity.ClrType).HasKey(first.Name);
                }
            }
        }
    }
}
