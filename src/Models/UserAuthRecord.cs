using System;

namespace MySystem.Models
{

    /// <summary>
    /// 用户认证记录
    /// </summary>
    public class UserAuthRecord
    {

        /// <summary>
        /// Gets or sets the Id.
        /// </summary>
        /// <value>The Id.</value>
        public int Id
        {
            // Identity key of one verification attempt.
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
        /// Gets or sets the AuthType.
        /// </summary>
        /// <value>The AuthType.</value>
        public int AuthType
        {
            // AuthType is an int with no enum on this type.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the ReturnMsg.
        /// </summary>
        /// <value>The ReturnMsg.</value>
        public string ReturnMsg
        {
            // ReturnMsg and ReturnCode are strings as received, so compare them as strings, not as
            // numbers.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the ReturnCode.
        /// </summary>
        /// <value>The ReturnCode.</value>
        public string ReturnCode
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the ResData.
        /// </summary>
        /// <value>The ResData.</value>
        public string ResData
        {
            // ResData and ReqData hold the raw response and request text; their size and format
            // are not constrained here.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the ReqData.
        /// </summary>
        /// <value>The ReqData.</value>
        public string ReqData
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the BankMobile.
        /// </summary>
        /// <value>The BankMobile.</value>
        public string BankMobile
        {
            // The bank and identity fields are plain strings with no format validation on this
            // type.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the BankName.
        /// </summary>
        /// <value>The BankName.</value>
        public string BankName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the BankCardAccount.
        /// </summary>
        /// <value>The BankCardAccount.</value>
        public string BankCardAccount
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the IdcardNo.
        /// </summary>
        /// <value>The IdcardNo.</value>
        public string IdcardNo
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
        /// Gets or sets the UserId.
        /// </summary>
        /// <value>The UserId.</value>
        public int UserId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the ChannelName.
        /// </summary>
        /// <value>The ChannelName.</value>
        public string ChannelName
        {
            // ChannelName and ChannelCode are kept separately; nothing keeps them consistent.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the ChannelCode.
        /// </summary>
        /// <value>The ChannelCode.</value>
        public string ChannelCode
        {
            get;
            set;
        }
    }
}
