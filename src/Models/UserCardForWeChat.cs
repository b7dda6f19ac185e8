using System;

namespace MySystem.Models
{

    /// <summary>
    /// 微信领券卡券
    /// </summary>
    public class UserCardForWeChat
    {

        /// <summary>
        /// Gets or sets the Id.
        /// </summary>
        /// <value>The Id.</value>
        public int Id
        {
            // Identity key of the coupon card row.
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
        /// Gets or sets the MerchantId.
        /// </summary>
        /// <value>The MerchantId.</value>
        public int MerchantId
        {
            // MerchantId is a plain int with no relation declared here.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the CardId.
        /// </summary>
        /// <value>The CardId.</value>
        public string CardId
        {
            // CardId is a string identifier, not the row key.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the EnterUrl.
        /// </summary>
        /// <value>The EnterUrl.</value>
        public string EnterUrl
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the EnterTips.
        /// </summary>
        /// <value>The EnterTips.</value>
        public string EnterTips
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the EnterName.
        /// </summary>
        /// <value>The EnterName.</value>
        public string EnterName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the SupplyBalance.
        /// </summary>
        /// <value>The SupplyBalance.</value>
        public ulong SupplyBalance
        {
            // SupplyBalance and SupplyBonus are ulong, presumably used as booleans, but any
            // unsigned value fits.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the SupplyBonus.
        /// </summary>
        /// <value>The SupplyBonus.</value>
        public ulong SupplyBonus
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Prerogative.
        /// </summary>
        /// <value>The Prerogative.</value>
        public string Prerogative
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Sku.
        /// </summary>
        /// <value>The Sku.</value>
        public string Sku
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the DateType.
        /// </summary>
        /// <value>The DateType.</value>
        public string DateType
        {
            // DateType, CodeType and CardType are free strings, with no allowed values enforced.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Quantity.
        /// </summary>
        /// <value>The Quantity.</value>
        public int Quantity
        {
            // Quantity is a signed int, so zero or negative values are not rejected here.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Description.
        /// </summary>
        /// <value>The Description.</value>
        public string Description
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Notice.
        /// </summary>
        /// <value>The Notice.</value>
        public string Notice
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Color.
        /// </summary>
        /// <value>The Color.</value>
        public string Color
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Title.
        /// </summary>
        /// <value>The Title.</value>
        public string Title
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the BrandName.
        /// </summary>
        /// <value>The BrandName.</value>
        public string BrandName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the CodeType.
        /// </summary>
        /// <value>The CodeType.</value>
        public string CodeType
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the LogoUrl.
        /// </summary>
        /// <value>The LogoUrl.</value>
        public string LogoUrl
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the CardType.
        /// </summary>
        /// <value>The CardType.</value>
        public string CardType
        {
            get;
            set;
        }
    }
}
