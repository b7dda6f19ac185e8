using System;

namespace MySystem.Models
{
    /// <summary>
    /// One row per user like on a comment. Nothing here stops duplicate (ProductCommentId, UserId)
    /// pairs, so uniqueness depends on the callers.
    /// </summary>
    public  class ProductCommentAgree
    {
        /// <summary>
        /// 评价赞，用户点击赞时保存，类似类别
        /// </summary>
        #region Fields
        
        public Int32 Id { get; set; }

        /// <summary>
        /// Icon:评价Id
        /// </summary>				
        public Int32 ProductCommentId { get; set; }

        /// <summary>
        /// Icon:用户Id
        /// </summary>				
        public Int32 UserId { get; set; }

        #endregion
    }

}
