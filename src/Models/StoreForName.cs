/*
 * Pairs a name string with a store id, with no uniqueness or null check applied.
 */
#nullable disable

namespace MySystem.Models
{
    public partial class StoreForName
    {
        public string Name { get; set; }
        public int StoreId { get; set; }
    }
}
