/*
 * Maps a team number string to a TeamId, with no uniqueness check.
 */
#nullable disable

namespace MySystem.Models
{
    public partial class TeamApplyForTeamNo
    {
        public string TeamNo { get; set; }
        public int TeamId { get; set; }
    }
}
