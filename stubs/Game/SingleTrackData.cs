// Stand-in for the game's SingleTrackData (one track of the level-select list).
public class SingleTrackData
{
    public int difficulty;
    public bool is_favorite;
    public bool json_format;
    public UserScores user_scores;

    // The player's results on the track; letter_grade "-" when not played.
    public class UserScores
    {
        public string letter_grade = "-";
        public int[] scores = new int[0];
    }
}
