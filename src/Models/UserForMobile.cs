namespace MySystem.Models
{

    /// <summary>
    /// 用户手机对象
    /// </summary>
    public class UserForMobile
    {

        /// <summary>
        /// Gets or sets the Mobile.
        /// 用户手机编号
        /// </summary>
        /// <value>The Mobile.</value>
        public string Mobile
        {
            // Kept as a string so leading zeros and symbols survive.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the UserId.
        /// 用户编号
        /// </summary>
        /// <value>The UserId.</value>
        public int UserId
        {
            // The int user id paired with the mobile number.
            get;
            set;
        }
    }
}
