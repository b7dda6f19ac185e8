using System;

namespace MySystem.Models
{
    /// <summary>
    /// Product keywords. ColIds and ProductIds are delimited strings held as text, so
    /// lookups split them rather than join on them.
    /// </summary>
    public  class ProductKeys
    {
        /// <summary>
        /// 产品关键字，分类标注，方便查找或搜索
        /// </summary>
        #region Fields

        /// <summary>
        /// Id
        /// </summary>
        public Int32 Id { get; set; }

        /// <summary>
        /// 排序
        /// </summary>
        public Int32 Sort { get; set; }
        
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
