/*
 * Reduced user record used for connected-user lists, highscore entries, invitations and game
 * opponents; Log formats it as one line.
 */
namespace OneLineDrawingDuel.JSON
{
    public class UserDataShort
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public int Icon { get; set; }

        public int Flag { get; set; }

        public int Score { get; set; }

        public int Position { get; set; }

        public string Log { get { return $"Id={Id} / Name={Name} / Icon={Icon} / Flag={Flag} / Score={Score} / Position={Position}"; } }
    }
}
