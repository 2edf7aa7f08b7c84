// Stand-in for the game's SavedCardCollection (one save slot's data, incl. the card collection).
public class SavedCardCollection
{
    // Per card: >0 copies owned, -1 previously owned, 0 never owned.
    public int[] cardcollectionstatus = new int[50];
    public int[] cardcollectionstatus_gold = new int[50];
}
