/*
 * Plain entity classes with public get/set properties and no behaviour, each mapping to one table:
 * broken-machine swap records with their per-device lines, help-profit reward rows with their
 * per-merchant details, and morning-meeting sign-in logs. All of them share the same leading
 * bookkeeping columns: Id, Sort, QueryCount, Status, the create and update dates, and the Seo
 * fields. HelpProfitReward is the class the sync service reads and updates, through its Status,
 * TradeMonth, UserId, RewardType and credit amount columns.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Update;
using System;

namespace MySystem.Models
{
    /// <summary>
    /// 破机换新信息表
    /// </summary>
    public class BrokenMachineChange
	{
		/// <summary>
		/// Id follows the EF Core naming convention for a primary key, so it is the key here and in
		/// every other class without any attribute.
		/// </summary>
		public  Int32 	Id	{ get; set; } 
		public  Int32 	Sort	{ get; set; } 
		public  Int32 	QueryCount	{ get; set; } 
		public  Int32 	Status	{ get; set; } 
		public  Int32 	Version	{ get; set; } 
		/// <summary>
		/// Dates are nullable so a row can leave them unset, while the Int32 and Decimal columns
		/// cannot be null and hold 0 when never assigned.
		/// </summary>
		public  DateTime? 	CreateDate	{ get; set; } 
		public  DateTime? 	UpdateDate	{ get; set; } 
		public  String 	CreateMan	{ get; set; } 
		public  String 	UpdateMan	{ get; set; } 
		public  String 	SeoTitle	{ get; set; } 
		public  String 	SeoKeyword	{ get; set; } 
		public  String 	SeoDescription	{ get; set; } 
		public  String 	OutStoreManagerMobile	{ get; set; } 
		public  String 	OutStoreManager	{ get; set; } 
		public  String 	OutStoreAddress	{ get; set; } 
		public  String 	OutStoreAreas	{ get; set; } 
		public  String 	OutStoreName	{ get; set; } 
		public  Int32 	OutStoreId	{ get; set; } 
		public  String 	OutProductName	{ get; set; } 
		public  Int32 	OutProductType	{ get; set; } 
		public  Int32 	BackStoreUserId	{ get; set; } 
		public  String 	Remark	{ get; set; } 
		public  String 	BackStoreName	{ get; set; } 
		public  Int32 	BackStoreId	{ get; set; } 
		public  String 	ChangeSnExpand	{ get; set; } 
		public  String 	OrderExpand	{ get; set; } 
		public  DateTime? 	CompleteTime	{ get; set; } 
		public  String 	AuditRemark	{ get; set; } 
		public  Int32 	AuditResult	{ get; set; } 
		public  DateTime? 	AuditTime	{ get; set; } 
		public  String 	AuditBy	{ get; set; } 
		public  DateTime? 	ChangeTime	{ get; set; } 
		public  Int32 	ChangeDeviceNum	{ get; set; } 
		public  String 	ChangeDeviceName	{ get; set; } 
		public  String 	BackProductName	{ get; set; } 
		public  Int32 	BackProductType	{ get; set; } 
		public  Int32 	UserId	{ get; set; } 
		public  String 	ChangeNo	{ get; set; } 
	} 

    /// <summary>
    /// 破机换新详情
    /// </summary>
    public class BrokenMachineChangeDetail
	{
		public  Int32 	Id	{ get; set; } 
		public  Int32 	Sort	{ get; set; } 
		public  Int32 	QueryCount	{ get; set; } 
		public  Int32 	Status	{ get; set; } 
		public  Int32 	Version	{ get; set; } 
		public  DateTime? 	CreateDate	{ get; set; } 
		public  DateTime? 	UpdateDate	{ get; set; } 
		public  String 	CreateMan	{ get; set; } 
		public  String 	UpdateMan	{ get; set; } 
		public  String 	SeoTitle	{ get; set; } 
		public  String 	SeoKeyword	{ get; set; } 
		public  String 	SeoDescription	{ get; set; } 
		public  Int32 	BackSnType	{ get; set; } 
		public  String 	Remark	{ get; set; } 
		public  Int32 	OutSnType	{ get; set; } 
		public  String 	OutSnNo	{ get; set; } 
		public  String 	OutProductName	{ get; set; } 
		public  Int32 	OutProductType	{ get; set; } 
		public  Int32 	BackDeviceStatus	{ get; set; } 
		public  String 	BackSnNo	{ get; set; } 
		public  Int32 	UserId	{ get; set; } 
		public  String 	BackProductName	{ get; set; } 
		public  Int32 	BackProductType	{ get; set; } 
		/// <summary>
		/// Both an Int32 ChangeId and a String ChangeNo are stored, and nothing here ties either
		/// one to a BrokenMachineChange row, so keeping them consistent is up to the code that
		/// writes them.
		/// </summary>
		public  Int32 	ChangeId	{ get; set; } 
		public  String 	ChangeNo	{ get; set; } 
	} 

    /// <summary>
    /// 开放-助力宝-分润表
    /// </summary>
    public class HelpProfitReward
	{
		public  Int32 	Id	{ get; set; } 
		public  Int32 	Sort	{ get; set; } 
		public  Int32 	QueryCount	{ get; set; } 
		/// <summary>
		/// Status drives the monthly sync: 0 is a freshly loaded row, 1 means DoHelpProfit has
		/// taken it for its month, and 2 means DoHelpProfit2 has credited it to the user's wallet;
		/// rows whose credit failed stay at 1.
		/// </summary>
		public  Int32 	Status	{ get; set; } 
		public  DateTime? 	CreateDate	{ get; set; } 
		public  DateTime? 	UpdateDate	{ get; set; } 
		public  String 	SeoTitle	{ get; set; } 
		public  String 	SeoKeyword	{ get; set; } 
		public  String 	SeoDescription	{ get; set; } 
		public  Int32 	TopUserId	{ get; set; } 
		public  Int32 	CheckStatus	{ get; set; } 
		public  Int32 	RewardMerCount	{ get; set; } 
		public  String 	Remark	{ get; set; } 
		public  String 	RewardDesc	{ get; set; } 
		public  String 	OpenRewardNo	{ get; set; } 
		public  Decimal 	DebitRewardAmount	{ get; set; } 
		/// <summary>
		/// CreditRewardAmount is summed per UserId and RewardType by the sync and added to both the
		/// user's balance and total; the Debit amounts take no part in that sum.
		/// </summary>
		public  Decimal 	CreditRewardAmount	{ get; set; } 
		public  Decimal 	DebitTradeAmt	{ get; set; } 
		/// <summary>
		/// CreditTradeAmt is summed the same way but only appears, formatted to two decimals, in
		/// the remark of the wallet record.
		/// </summary>
		public  Decimal 	CreditTradeAmt	{ get; set; } 
		/// <summary>
		/// RewardType becomes the ChangeType of the wallet record, and a failed credit is kept out
		/// of the final status update by its UserId and RewardType pair.
		/// </summary>
		public  Int32 	RewardType	{ get; set; } 
		public  Int32 	BrandId	{ get; set; } 
		/// <summary>
		/// UserId is looked up as both Users.Id and UserAccount.Id, and an account row with that id
		/// is created when none exists.
		/// </summary>
		public  Int32 	UserId	{ get; set; } 
		public  DateTime? 	TradeDate	{ get; set; } 
		/// <summary>
		/// TradeMonth is a string compared exactly against the month text taken from the queue
		/// message, so both sides must use the same format.
		/// </summary>
		public  String 	TradeMonth	{ get; set; } 
	} 

    /// <summary>
    /// 开放-助力宝-分润记录明细表
    /// </summary>
    public class HelpProfitRewardDetail
	{
		public  Int32 	Id	{ get; set; } 
		public  Int32 	Sort	{ get; set; } 
		public  Int32 	QueryCount	{ get; set; } 
		public  Int32 	Status	{ get; set; } 
		public  DateTime? 	CreateDate	{ get; set; } 
		public  DateTime? 	UpdateDate	{ get; set; } 
		public  String 	SeoTitle	{ get; set; } 
		public  String 	SeoKeyword	{ get; set; } 
		public  String 	SeoDescription	{ get; set; } 
		public  Int32 	TopUserId	{ get; set; } 
		public  Int32 	CheckStatus	{ get; set; } 
		public  String 	OpenDetailRec	{ get; set; } 
		public  String 	Remark	{ get; set; } 
		public  String 	RewardDesc	{ get; set; } 
		public  String 	OpenRewardNo	{ get; set; } 
		public  Decimal 	DebitRewardAmount	{ get; set; } 
		public  Decimal 	CreditRewardAmount	{ get; set; } 
		public  Decimal 	DebitTradeAmt	{ get; set; } 
		public  Decimal 	CreditTradeAmt	{ get; set; } 
		public  String 	RewardTips	{ get; set; } 
		public  Int32 	RewardType	{ get; set; } 
		public  Int32 	MerBuddyType	{ get; set; } 
		public  Int32 	SnStoreId	{ get; set; } 
		public  DateTime? 	StandardDate	{ get; set; } 
		public  Int32 	SnApplyUserId	{ get; set; } 
		public  Int32 	SnType	{ get; set; } 
		public  String 	MerNo	{ get; set; } 
		public  String 	SnNo	{ get; set; } 
		public  Int32 	DirectUserId	{ get; set; } 
		public  Int32 	MerchantId	{ get; set; } 
		public  String 	ProductName	{ get; set; } 
		public  Int32 	BrandId	{ get; set; } 
		public  Int32 	UserId	{ get; set; } 
		public  DateTime? 	TradeDate	{ get; set; } 
		public  String 	TradeMonth	{ get; set; } 
	} 

    /// <summary>
    /// 早会签到日志
    /// </summary>
    public class SchoolMorningMeetLog
	{
		/// <summary>
		/// No unique rule on UserId and MeetId is declared here, so this class by itself does not
		/// stop a second sign-in for the same meeting.
		/// </summary>
		public  Int32 	Id	{ get; set; } 
		public  Int32 	Sort	{ get; set; } 
		public  Int32 	QueryCount	{ get; set; } 
		public  Int32 	Status	{ get; set; } 
		public  DateTime? 	CreateDate	{ get; set; } 
		public  DateTime? 	UpdateDate	{ get; set; } 
		public  String 	SeoTitle	{ get; set; } 
		public  String 	SeoKeyword	{ get; set; } 
		public  String 	SeoDescription	{ get; set; } 
		public  Int32 	UserId	{ get; set; } 
		public  Int32 	MeetId	{ get; set; } 
	} 

}
