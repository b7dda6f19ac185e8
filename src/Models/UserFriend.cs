namespace MySystem.Models
{

    /// <summary>
    /// 用户好友表
    /// </summary>
    public class UserFriend
    {

        /// <summary>
        /// Gets or sets the Id.
        /// </summary>
        /// <value>The Id.</value>
        public int Id
        {
            // The key of the link row.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the FriendId.
        /// </summary>
        /// <value>The FriendId.</value>
        public int FriendId
        {
            // One row links UserId to FriendId in a single direction; nothing here requires a
            // reverse row or blocks duplicates or self links.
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
    }
}
