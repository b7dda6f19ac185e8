/*
 * Holds a menu id and a name as plain strings.
 */
namespace MySystem.Models
{
    public class MenuRight
    {
        public string MenuId { get; set; }
        public string Name { get; set; }
    }
}
