/*
 * Holds a merchant's certificate, merchant number, real name, merchant id, brand id and four
 * integer prize flags, with no logic or validation.
 */
using System;

namespace MySystem.Models
{
    public  class PosMerchantOtherInfo
    {
        /// <summary>
        /// POS机主账户其他信息，身份证/法人代表人,进件中拿到的信息，为了方便显示设计的一个单独获取的接口 
        /// </summary>
        #region Fields
        public String CertId { get;set;} 
        public String MerNo { get;set;} 
        public String RealName { get;set;} 
        public Int32 MerchantId { get;set;} 
        /// <summary>
        /// The four flags are separate integers with no range checked here; unset ones read as 0.
        /// </summary>
        public Int32 PrizeFlag4 { get;set;}
        public Int32 PrizeFlag3 { get;set;}
        public Int32 PrizeFlag2 { get;set;}
        public Int32 PrizeFlag1 { get;set;}
        /// <summary>
        /// 所属品牌BrandId
        /// </summary>
        public Int32 BrandId { get;set;} 
        #endregion
    }

}
