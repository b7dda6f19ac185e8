using System;

namespace MySystem.Models
{

    /// <summary>
    /// A user's contact address; several rows may share one UserId.
    /// </summary>
    public class UserAddress
    {

        /// <summary>
        /// Gets or sets the Id.
        /// </summary>
        /// <value>The Id.</value>
        public int Id
        {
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
        /// Gets or sets the IsDefault.
        /// 是否默认联系人 1：默认 0：普通
        /// </summary>
        /// <value>The IsDefault.</value>
        public ulong IsDefault
        {
            // Stored as a ulong, but only 1 (default) and 0 (ordinary) are described. Nothing here
            // stops two rows of one user from both being marked default.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Areas.
        /// </summary>
        /// <value>The Areas.</value>
        public string Areas
        {
            // Areas is a free string; its structure is not defined here.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the UserId.
        /// </summary>
        /// <value>The UserId.</value>
        public int UserId
        {
            // UserId is a plain int with no navigation property.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Mobile.
        /// </summary>
        /// <value>The Mobile.</value>
        public string Mobile
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the RealName.
        /// </summary>
        /// <value>The RealName.</value>
        public string RealName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the PostalCode.
        /// </summary>
        /// <value>The PostalCode.</value>
        public string PostalCode
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Address.
        /// </summary>
        /// <value>The Address.</value>
        public string Address
        {
            get;
            set;
        }
    }
}
