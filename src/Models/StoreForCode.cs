/*
 * Pairs a code string with a store id; nothing here enforces that either is unique.
 */
#nullable disable

namespace MySystem.Models
{
    public partial class StoreForCode
    {
        public string Code { get; set; }
        public int StoreId { get; set; }
    }
}
