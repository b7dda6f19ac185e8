/*
 * Pairs a menu identifier string with a display name, both unchecked.
 */
namespace MySystem.BsModels
{
    public class MenuRight
    {
        public string MenuId { get; set; }

        public string Name { get; set; }
    }
}
