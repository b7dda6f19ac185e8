/*
 * Carries a single order number string, which is null until it is assigned.
 */
#nullable disable

namespace MySystem.Models
{
    public partial class SpOrderNos
    {
        public string OrderNo { get; set; }
    }
}
