using System;

namespace MySystem.Models
{

    /// <summary>
    /// 交易记录
    /// </summary>
    public class TradeRecord
    {

        /// <summary>
        /// Gets or sets the Id.
        /// </summary>
        /// <value>The Id.</value>
        public int Id
        {
            // Identity key of the trade record.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Sort.
        /// </summary>
        /// <value>The Sort.</value>
        public int Sort
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the QueryCount.
        /// </summary>
        /// <value>The QueryCount.</value>
        public int QueryCount
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Status.
        /// </summary>
        /// <value>The Status.</value>
        public int Status
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Version.
        /// </summary>
        /// <value>The Version.</value>
        public int Version
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the CreateDate.
        /// </summary>
        /// <value>The CreateDate.</value>
        public DateTime? CreateDate
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the UpdateDate.
        /// </summary>
        /// <value>The UpdateDate.</value>
        public DateTime? UpdateDate
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the CreateMan.
        /// </summary>
        /// <value>The CreateMan.</value>
        public string CreateMan
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the UpdateMan.
        /// </summary>
        /// <value>The UpdateMan.</value>
        public string UpdateMan
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the SeoTitle.
        /// </summary>
        /// <value>The SeoTitle.</value>
        public string SeoTitle
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the SeoKeyword.
        /// </summary>
        /// <value>The SeoKeyword.</value>
        public string SeoKeyword
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the SeoDescription.
        /// </summary>
        /// <value>The SeoDescription.</value>
        public string SeoDescription
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the MerUserId.
        /// </summary>
        /// <value>The MerUserId.</value>
        public int MerUserId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the TopUserId.
        /// </summary>
        /// <value>The TopUserId.</value>
        public int TopUserId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Remark.
        /// </summary>
        /// <value>The Remark.</value>
        public string Remark
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the BrandId.
        /// </summary>
        /// <value>The BrandId.</value>
        public int BrandId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the DirectFlag.
        /// </summary>
        /// <value>The DirectFlag.</value>
        public ulong DirectFlag
        {
            // DirectFlag and MerHelpFlag are ulong, while CapFlag and QrPayFlag are int, so flag
            // comparisons need matching literal types.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the CapFlag.
        /// </summary>
        /// <value>The CapFlag.</value>
        public int CapFlag
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the QrPayFlag.
        /// </summary>
        /// <value>The QrPayFlag.</value>
        public int QrPayFlag
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the BankCardType.
        /// </summary>
        /// <value>The BankCardType.</value>
        public int BankCardType
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the TradeAmount.
        /// </summary>
        /// <value>The TradeAmount.</value>
        public decimal TradeAmount
        {
            // Decimal avoids binary rounding on money; no sign or range check applies here.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the TradeSerialNo.
        /// </summary>
        /// <value>The TradeSerialNo.</value>
        public string TradeSerialNo
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the ClearDate.
        /// </summary>
        /// <value>The ClearDate.</value>
        public DateTime? ClearDate
        {
            // ClearDate and TradeDate are nullable DateTimes here, unlike the string dates in
            // TradeDaySummary, so conversion is needed between the two types.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the TradeDate.
        /// </summary>
        /// <value>The TradeDate.</value>
        public DateTime? TradeDate
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the SnNo.
        /// </summary>
        /// <value>The SnNo.</value>
        public string SnNo
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the MerBuddyType.
        /// </summary>
        /// <value>The MerBuddyType.</value>
        public int MerBuddyType
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the HelpMonthCount.
        /// </summary>
        /// <value>The HelpMonthCount.</value>
        public int HelpMonthCount
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the MerHelpFlag.
        /// </summary>
        /// <value>The MerHelpFlag.</value>
        public ulong MerHelpFlag
        {
            // A ulong flag, kept separate from HelpMonthCount; nothing here ties the two together.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the MerNo.
        /// </summary>
        /// <value>The MerNo.</value>
        public string MerNo
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the MerchantId.
        /// </summary>
        /// <value>The MerchantId.</value>
        public int MerchantId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the UserId.
        /// </summary>
        /// <value>The UserId.</value>
        public int UserId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the RecordNo.
        /// </summary>
        /// <value>The RecordNo.</value>
        public string RecordNo
        {
            // RecordNo is a plain string with no uniqueness enforced on this type.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the ParentNav.
        /// </summary>
        /// <value>The ParentNav.</value>
        public string ParentNav
        {
            // ParentNav is an unparsed string; its format is not defined on this type.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the PayType.
        /// </summary>
        /// <value>The PayType.</value>
        public int PayType
        {
            get;
            set;
        }

        /// <summary>
        /// 团团充 0 普通交易，1 团团充,
        /// </summary>
        /// <value>The VipFlag.</value>
        public int VipFlag
        {
            // Per the summary, only 0 and 1 are meaningful, yet the int type accepts any value.
            get;
            set;
        }
    }
}
