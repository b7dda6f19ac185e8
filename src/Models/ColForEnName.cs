/*
 * Pairs an EnName string with an integer ColId, storing data only.
 */
namespace MySystem.Models
{
    public class ColForEnName
    {
        public string EnName { get; set; }
        public int ColId { get; set; }
    }
}
