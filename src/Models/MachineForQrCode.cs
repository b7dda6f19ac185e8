/*
 * Plain property holder linking a merchant id to a data id, MachineSnNo, SnNo and an optional
 * BindDate.
 */
using System;

namespace MySystem.Models
{
    public class MachineForQrCode
    {
        public string DataId { get; set; }
        public int MerchantId { get; set; }
        public string MachineSnNo { get; set; }
        public string SnNo { get; set; }
        public DateTime? BindDate { get; set; }
    }
}
