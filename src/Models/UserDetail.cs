using System;

namespace MySystem.Models
{

    /// <summary>
    /// 用户资料详情表
    /// </summary>
    public class UserDetail
    {

        /// <summary>
        /// Gets or sets the Id.
        /// </summary>
        /// <value>The Id.</value>
        public int Id
        {
            // The key of the detail row; there is no UserId here, so Id is the only link.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Interests.
        /// </summary>
        /// <value>The Interests.</value>
        public string Interests
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the UpdateMan.
        /// </summary>
        /// <value>The UpdateMan.</value>
        public int UpdateMan
        {
            // UpdateMan and AddMan are ints here, unlike the string CreateMan and UpdateMan on
            // other types.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the AddMan.
        /// </summary>
        /// <value>The AddMan.</value>
        public int AddMan
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Note.
        /// </summary>
        /// <value>The Note.</value>
        public string Note
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the CardAddAddress.
        /// </summary>
        /// <value>The CardAddAddress.</value>
        public int CardAddAddress
        {
            // CardAddAddress is an int, not address text.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the CardExpireDate.
        /// 客户加入会员日期
        /// </summary>
        /// <value>The CardExpireDate.</value>
        public DateTime? CardExpireDate
        {
            // The summary calls this the date the customer joined as a member, although the name
            // says expiry; the code sets neither meaning.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the TrafficTool.
        /// 交通工具 枚举TrafficTool
        /// </summary>
        /// <value>The TrafficTool.</value>
        public int TrafficTool
        {
            // TrafficTool, FamilyIncome, EduLevel and UserJob are stored as ints of the named
            // enums, so reordering those enums would change the meaning of stored values.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the FamilyIncome.
        /// 家庭收入 枚举FamilyIncome
        /// </summary>
        /// <value>The FamilyIncome.</value>
        public int FamilyIncome
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the EduLevel.
        /// 教育程度 枚举EduLevel
        /// </summary>
        /// <value>The EduLevel.</value>
        public int EduLevel
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the ToShopDate.
        /// 到店日期
        /// </summary>
        /// <value>The ToShopDate.</value>
        public DateTime? ToShopDate
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the PrivatePhone.
        /// 私人电话
        /// </summary>
        /// <value>The PrivatePhone.</value>
        public string PrivatePhone
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the OfficePhone.
        /// 公司电话
        /// </summary>
        /// <value>The OfficePhone.</value>
        public string OfficePhone
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the UserJob.
        /// 职位 枚举userjob
        /// </summary>
        /// <value>The UserJob.</value>
        public int UserJob
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Email.
        /// 邮箱
        /// </summary>
        /// <value>The Email.</value>
        public string Email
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
        /// Gets or sets the Birthday.
        /// 生日
        /// </summary>
        /// <value>The Birthday.</value>
        public DateTime? Birthday
        {
            // Nullable, so an unknown birthday is allowed.
            get;
            set;
        }
    }
}
