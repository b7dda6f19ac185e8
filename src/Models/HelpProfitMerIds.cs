/*
 * Pairs a MerchantId with a UserId, and both default to 0.
 */
namespace MySystem.Models
{
    public class HelpProfitMerIds
    {
        public int MerchantId { get; set; }
        public int UserId { get; set; }
    }
}
