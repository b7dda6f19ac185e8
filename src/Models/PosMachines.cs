/*
 * Holds one device record as plain properties: identifiers, several user ids, trade totals, and
 * binding and activation state, with no behavior or checks.
 */
using System;
namespace MySystem.Models
{
    public class PosMachines
    {
        public int Id { get; set; }
        public int Sort { get; set; }
        public int QueryCount { get; set; }
        public int Status { get; set; }
        public int Version { get; set; }
        public DateTime? CreateDate { get; set; }
        public DateTime? UpdateDate { get; set; }
        public string CreateMan { get; set; }
        public string UpdateMan { get; set; }
        public string SeoTitle { get; set; }
        public string SeoKeyword { get; set; }
        public string SeoDescription { get; set; }
        public int SourceStoreId { get; set; }
        public int OrderId { get; set; }
        public DateTime? RecycEndDate { get; set; }
        public string DeviceKind { get; set; }
        public string DeviceName { get; set; }
        public string BatchNo { get; set; }
        public string DeviceType { get; set; }
        public int PosSnType { get; set; }
        /// <summary>
        /// BindMerchantId, StoreId, UserId and BuyUserId are plain ints defaulting to 0; no object
        /// references are held.
        /// </summary>
        public int BindMerchantId { get; set; }
        public string ActivityList { get; set; }
        /// <summary>
        /// ScanQrTrade, DebitCardTrade and CreditTrade are separate decimal totals; no combined
        /// total is stored.
        /// </summary>
        public decimal ScanQrTrade { get; set; }
        public decimal DebitCardTrade { get; set; }
        public int StoreId { get; set; }
        public int RecycBackCount { get; set; }
        public string PrizeParams { get; set; }
        /// <summary>
        /// IsVip and IsPurchase are unsigned longs, not bools, defaulting to 0.
        /// </summary>
        public ulong IsVip { get; set; }
        public decimal CreditTrade { get; set; }
        public int BrandId { get; set; }
        public string UserNav { get; set; }
        public int BuyUserId { get; set; }
        public DateTime? TransferTime { get; set; }
        public string PosSn { get; set; }
        public ulong IsPurchase { get; set; }
        public int UserId { get; set; }
        public DateTime? BindingTime { get; set; }
        public DateTime? ActivationTime { get; set; }
        public string Detail { get; set; }
        /// <summary>
        /// ActivationState and BindingState are ints independent of the nullable ActivationTime and
        /// BindingTime, so a state can change without a time being set.
        /// </summary>
        public int ActivationState { get; set; }
        public int BindingState { get; set; }
    }
}
