using System;

namespace MySystem.Models
{
    /// <summary>
    /// Keyword projection with no Id. ColIds and ProductIds are delimited strings held as text, so
    /// lookups split them rather than join on them.
    /// </summary>
    public  class ProductKeys
    {
        /// <summary>
        /// 产品关键字，分类标注，方便查找或搜索
        /// </summary>
        #region Fields
        
        /// <summary>
        /// Icon:类别名称
        /// </summary>				
        public String Name { get; set; }

        /// <summary>
        /// Icon:分类id
        /// </summary>				
        public String ColIds { get; set; }

        /// <summary>
        /// Icon:产品名称|名称|产品关键字
        /// </summary>				
        public String ProductIds { get; set; }

        #endregion
        public Int32 Status { get; set; }
    }

}
