using System;

namespace MySystem.Models
{

    /// <summary>
    /// 团队日top
    /// </summary>
    public class TeamPersonDayTop
    {

        /// <summary>
        /// Gets or sets the Id.
        /// </summary>
        /// <value>The Id.</value>
        public int Id
        {
            // Identity key of the ranking row; every other field here is plain data with no key or
            // relation declared on the type.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Sort.
        /// </summary>
        /// <value>The Sort.</value>
        public int Sort
        {
            // Sort is a plain int, so its default is 0 until a value is assigned.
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
            // Status is an int with no enum behind it on this type, so any integer is accepted.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Version.
        /// </summary>
        /// <value>The Version.</value>
        public int Version
        {
            // Version is a plain int, and nothing on this type increments or checks it.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the CreateDate.
        /// </summary>
        /// <value>The CreateDate.</value>
        public DateTime? CreateDate
        {
            // CreateDate and UpdateDate are nullable, so rows may carry no timestamp at all.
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
        /// Gets or sets the Remark.
        /// </summary>
        /// <value>The Remark.</value>
        public string Remark
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the TeamActMerNum.
        /// </summary>
        /// <value>The TeamActMerNum.</value>
        public int TeamActMerNum
        {
            // TeamActMerNum and ActMerNum are separate counters; nothing on this type keeps one at
            // or above the other.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the ActMerNum.
        /// </summary>
        /// <value>The ActMerNum.</value>
        public int ActMerNum
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the TeamEndDate.
        /// </summary>
        /// <value>The TeamEndDate.</value>
        public DateTime? TeamEndDate
        {
            // Both team dates are nullable, and nothing here requires TeamStartDate to come before
            // TeamEndDate.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the TeamStartDate.
        /// </summary>
        /// <value>The TeamStartDate.</value>
        public DateTime? TeamStartDate
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the TeamUserId.
        /// </summary>
        /// <value>The TeamUserId.</value>
        public int TeamUserId
        {
            // TeamUserId, TeamId, TopUserId and UserId are bare ints with no navigation
            // properties, so joins must be written by hand.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the TeamId.
        /// </summary>
        /// <value>The TeamId.</value>
        public int TeamId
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
        /// Gets or sets the TopUserId.
        /// </summary>
        /// <value>The TopUserId.</value>
        public int TopUserId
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
        /// Gets or sets the StatMonth.
        /// </summary>
        /// <value>The StatMonth.</value>
        public string StatMonth
        {
            // StatMonth and StatDate are strings, so they sort and compare as text, not as dates;
            // keep one fixed format so text order matches date order.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the StatDate.
        /// </summary>
        /// <value>The StatDate.</value>
        public string StatDate
        {
            get;
            set;
        }
    }
}
