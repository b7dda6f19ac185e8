/*
 * Carries a user's id, codes, mobile numbers and ParentNav as plain strings, null until set.
 */
namespace MySystem.Models
{
    public class TmpUser
    {
        public string Id { get; set; }
        public string MakerCode { get; set; }
        public string Mobile { get; set; }
        public string ReferenceCode { get; set; }
        public string ReferenceMobile { get; set; }
        public string ParentNav { get; set; }
    }
}
