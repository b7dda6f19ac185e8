using System;

namespace MySystem.Models
{

    /// <summary>
    /// 交易日汇总
    /// </summary>
    public class TradeDaySummary
    {

        /// <summary>
        /// Gets or sets the Id.
        /// </summary>
        /// <value>The Id.</value>
        public int Id
        {
            // Identity key of the summary row; the amount columns below have no key or relation of
            // their own.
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
        /// Gets or sets the TopUserId.
        /// </summary>
        /// <value>The TopUserId.</value>
        public int TopUserId
        {
            // TopUserId is a plain int with no relation declared here.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the HelpNonDirectNonQrDebitTradeAmt.
        /// </summary>
        /// <value>The HelpNonDirectNonQrDebitTradeAmt.</value>
        public decimal HelpNonDirectNonQrDebitTradeAmt
        {
            // The amount columns split trade totals along four axes: Help or NotHelp, Direct or
            // NonDirect, Qr or NonQr, and Debit or Credit. Nothing on this type keeps the
            // subtotals and totals consistent with each other; whatever code writes them must do
            // that.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the HelpDirectNonQrDebitTradeAmt.
        /// </summary>
        /// <value>The HelpDirectNonQrDebitTradeAmt.</value>
        public decimal HelpDirectNonQrDebitTradeAmt
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the HelpNonDirectQrDebitTradeAmt.
        /// </summary>
        /// <value>The HelpNonDirectQrDebitTradeAmt.</value>
        public decimal HelpNonDirectQrDebitTradeAmt
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the HelpDirectQrDebitTradeAmt.
        /// </summary>
        /// <value>The HelpDirectQrDebitTradeAmt.</value>
        public decimal HelpDirectQrDebitTradeAmt
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the HelpNonDirectDebitCapNum.
        /// </summary>
        /// <value>The HelpNonDirectDebitCapNum.</value>
        public decimal HelpNonDirectDebitCapNum
        {
            // In the Help group the CapNum columns are decimal, while the matching NotHelp CapNum
            // columns are int. Copying between the two groups needs an explicit conversion, and a
            // fractional value cannot go into the int side unchanged.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the HelpNonDirectDebitCapTradeAmt.
        /// </summary>
        /// <value>The HelpNonDirectDebitCapTradeAmt.</value>
        public decimal HelpNonDirectDebitCapTradeAmt
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the HelpNonDirectDebitTradeAmt.
        /// </summary>
        /// <value>The HelpNonDirectDebitTradeAmt.</value>
        public decimal HelpNonDirectDebitTradeAmt
        {
            // HelpNonDirectDebitTradeAmt sits beside the Qr, NonQr and Cap columns of the same
            // kind; how it relates to them is not enforced here.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the HelpDirectDebitCapNum.
        /// </summary>
        /// <value>The HelpDirectDebitCapNum.</value>
        public decimal HelpDirectDebitCapNum
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the HelpDirectDebitCapTradeAmt.
        /// </summary>
        /// <value>The HelpDirectDebitCapTradeAmt.</value>
        public decimal HelpDirectDebitCapTradeAmt
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the HelpDirectDebitTradeAmt.
        /// </summary>
        /// <value>The HelpDirectDebitTradeAmt.</value>
        public decimal HelpDirectDebitTradeAmt
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the HelpNonDirectNonQrCreditTradeAmt.
        /// </summary>
        /// <value>The HelpNonDirectNonQrCreditTradeAmt.</value>
        public decimal HelpNonDirectNonQrCreditTradeAmt
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the HelpDirectNonQrCreditTradeAmt.
        /// </summary>
        /// <value>The HelpDirectNonQrCreditTradeAmt.</value>
        public decimal HelpDirectNonQrCreditTradeAmt
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the HelpNonDirectQrCreditTradeAmt.
        /// </summary>
        /// <value>The HelpNonDirectQrCreditTradeAmt.</value>
        public decimal HelpNonDirectQrCreditTradeAmt
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the HelpDirectQrCreditTradeAmt.
        /// </summary>
        /// <value>The HelpDirectQrCreditTradeAmt.</value>
        public decimal HelpDirectQrCreditTradeAmt
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the HelpNonDirectCreditTradeAmt.
        /// </summary>
        /// <value>The HelpNonDirectCreditTradeAmt.</value>
        public decimal HelpNonDirectCreditTradeAmt
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the HelpDirectCreditTradeAmt.
        /// </summary>
        /// <value>The HelpDirectCreditTradeAmt.</value>
        public decimal HelpDirectCreditTradeAmt
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the HelpNonDirectTradeAmt.
        /// </summary>
        /// <value>The HelpNonDirectTradeAmt.</value>
        public decimal HelpNonDirectTradeAmt
        {
            // The NonDirect and Direct trade amounts are held as separate columns, not computed
            // from the credit and debit columns, so they can drift apart if only some columns are
            // updated.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the HelpDirectTradeAmt.
        /// </summary>
        /// <value>The HelpDirectTradeAmt.</value>
        public decimal HelpDirectTradeAmt
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the NotHelpNonDirectNonQrDebitTradeAmt.
        /// </summary>
        /// <value>The NotHelpNonDirectNonQrDebitTradeAmt.</value>
        public decimal NotHelpNonDirectNonQrDebitTradeAmt
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the NotHelpDirectNonQrDebitTradeAmt.
        /// </summary>
        /// <value>The NotHelpDirectNonQrDebitTradeAmt.</value>
        public decimal NotHelpDirectNonQrDebitTradeAmt
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the NotHelpNonDirectQrDebitTradeAmt.
        /// </summary>
        /// <value>The NotHelpNonDirectQrDebitTradeAmt.</value>
        public decimal NotHelpNonDirectQrDebitTradeAmt
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the NotHelpDirectQrDebitTradeAmt.
        /// </summary>
        /// <value>The NotHelpDirectQrDebitTradeAmt.</value>
        public decimal NotHelpDirectQrDebitTradeAmt
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the NotHelpNonDirectDebitCapNum.
        /// </summary>
        /// <value>The NotHelpNonDirectDebitCapNum.</value>
        public int NotHelpNonDirectDebitCapNum
        {
            // An int count, unlike the decimal HelpNonDirectDebitCapNum column.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the NotHelpNonDirectDebitCapTradeAmt.
        /// </summary>
        /// <value>The NotHelpNonDirectDebitCapTradeAmt.</value>
        public decimal NotHelpNonDirectDebitCapTradeAmt
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the NotHelpNonDirectDebitTradeAmt.
        /// </summary>
        /// <value>The NotHelpNonDirectDebitTradeAmt.</value>
        public decimal NotHelpNonDirectDebitTradeAmt
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the NotHelpDirectDebitCapNum.
        /// </summary>
        /// <value>The NotHelpDirectDebitCapNum.</value>
        public int NotHelpDirectDebitCapNum
        {
            // An int count, unlike the decimal HelpDirectDebitCapNum column.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the NotHelpDirectDebitCapTradeAmt.
        /// </summary>
        /// <value>The NotHelpDirectDebitCapTradeAmt.</value>
        public decimal NotHelpDirectDebitCapTradeAmt
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the NotHelpDirectDebitTradeAmt.
        /// </summary>
        /// <value>The NotHelpDirectDebitTradeAmt.</value>
        public decimal NotHelpDirectDebitTradeAmt
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the NotHelpNonDirectNonQrCreditTradeAmt.
        /// </summary>
        /// <value>The NotHelpNonDirectNonQrCreditTradeAmt.</value>
        public decimal NotHelpNonDirectNonQrCreditTradeAmt
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the NotHelpDirectNonQrCreditTradeAmt.
        /// </summary>
        /// <value>The NotHelpDirectNonQrCreditTradeAmt.</value>
        public decimal NotHelpDirectNonQrCreditTradeAmt
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the NotHelpNonDirectQrCreditTradeAmt.
        /// </summary>
        /// <value>The NotHelpNonDirectQrCreditTradeAmt.</value>
        public decimal NotHelpNonDirectQrCreditTradeAmt
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the NotHelpDirectQrCreditTradeAmt.
        /// </summary>
        /// <value>The NotHelpDirectQrCreditTradeAmt.</value>
        public decimal NotHelpDirectQrCreditTradeAmt
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the NotHelpNonDirectCreditTradeAmt.
        /// </summary>
        /// <value>The NotHelpNonDirectCreditTradeAmt.</value>
        public decimal NotHelpNonDirectCreditTradeAmt
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the NotHelpDirectCreditTradeAmt.
        /// </summary>
        /// <value>The NotHelpDirectCreditTradeAmt.</value>
        public decimal NotHelpDirectCreditTradeAmt
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the NotHelpNonDirectTradeAmt.
        /// </summary>
        /// <value>The NotHelpNonDirectTradeAmt.</value>
        public decimal NotHelpNonDirectTradeAmt
        {
            // These are also stored values, not sums computed on read.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the NotHelpDirectTradeAmt.
        /// </summary>
        /// <value>The NotHelpDirectTradeAmt.</value>
        public decimal NotHelpDirectTradeAmt
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the MgrName.
        /// </summary>
        /// <value>The MgrName.</value>
        public string MgrName
        {
            // MgrName and MgrNo are free strings with no lookup tied to them here.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the MgrNo.
        /// </summary>
        /// <value>The MgrNo.</value>
        public string MgrNo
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
        /// Gets or sets the TradeMonth.
        /// </summary>
        /// <value>The TradeMonth.</value>
        public string TradeMonth
        {
            // TradeMonth and TradeDate are strings, so range filters compare as text; keep them
            // zero-padded in one format.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the TradeDate.
        /// </summary>
        /// <value>The TradeDate.</value>
        public string TradeDate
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
        /// Gets or sets the PayType.
        /// </summary>
        /// <value>The PayType.</value>
        public int PayType
        {
            // PayType and VipFlag are ints; TradeRecord.VipFlag documents 0 and 1, but this type
            // does not enforce those values.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the VipFlag.
        /// </summary>
        /// <value>The VipFlag.</value>
        public int VipFlag
        {
            get;
            set;
        }
    }
}
