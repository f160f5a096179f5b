/// LeaderboardEntry
/// Represents a single entry in the leaderboard, both the stat and other related details.
/// This is a wrapper, as the underlying API calls are more complex.
public class LeaderboardEntry
{
    /// <summary>
    /// orderingRank is the position used for lookups. displayRank is the number shown, which
    /// LeaderboardDisplay takes from the entry when one exists.
    /// </summary>
    public int orderingRank;
    public int displayRank;
    public string gamerTag;
    public int score;
    public int stars;
    public int ribbonAccuracy;
    public ulong steamID;

    /// <summary>
    /// The defaults describe an empty slot. A dash tag with zero values renders as dashes on a
    /// display line.
    /// </summary>
    public LeaderboardEntry(int ordering_rank_in = 0, int display_rank_in = 0, string gamerTag_in = "-", int score_in = 0, int numStars_in = 0, int ribbonAccuracy_in = 0, ulong steamID_in = 0)
    {
        orderingRank = ordering_rank_in;
        displayRank = display_rank_in;
        gamerTag = gamerTag_in;
        score = score_in;
        stars = numStars_in;
        ribbonAccuracy = ribbonAccuracy_in;
        steamID = steamID_in;
    }
}
