namespace MySystem.Models
{

    /// <summary>
    /// 用户编号对象
    /// </summary>
    public class UserForMakerCode
    {

        /// <summary>
        /// Gets or sets the MakerCode.
        /// PU00001用户的MakerCode编号
        /// </summary>
        /// <value>The MakerCode.</value>
        public string MakerCode
        {
            // A string code; no format is enforced by this type.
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
            // An int here, unlike UserForRealName.UserId, which is a string.
            get;
            set;
        }
    }
}
