/*
 * Pairs a team name string with the TeamId it belongs to.
 */
#nullable disable

namespace MySystem.Models
{
    public partial class TeamApplyForTeamName
    {
        public string TeamName { get; set; }
        public int TeamId { get; set; }
    }
}
