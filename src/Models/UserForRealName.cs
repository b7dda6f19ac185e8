namespace MySystem.Models
{

    /// <summary>
    /// 用户姓名对象
    /// </summary>
    public class UserForRealName
    {

        /// <summary>
        /// Gets or sets the RealName.
        /// 用户姓名编号
        /// </summary>
        /// <value>The RealName.</value>
        public string RealName
        {
            // The lookup value, stored as free text.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the UserId.
        /// 用户编号
        /// </summary>
        /// <value>The UserId.</value>
        public string UserId
        {
            // A string here, while the other lookup types use int, so matching against them needs
            // conversion.
            get;
            set;
        }
    }
}
