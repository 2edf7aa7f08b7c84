// Stand-in for the game's CollectionChooser (the track-collections window of level select).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Opening sets the window open and shows the name at chosen_index. Update reads keys only while
/// the window is open. The arrows wrap round the list, so Left from index 0 of 3 collections gives
/// (0 + 3 - 1) % 3 = 2.
/// </summary>
public class CollectionChooser : MonoBehaviour
{
    public enum window_states { closed, open }

    public window_states window_state = window_states.closed;
    public Text txt_collection_name;
    public Text txt_collection_desc;
    public Text txt_collection_meta;
    public int chosen_index;
    public List<string> all_collections = new List<string>();
    public readonly List<string> clicks = new List<string>();

    public void openCollectionsWindow()
    {
        window_state = window_states.open;
        showCollection();
    }

    // Left/Right move through the collections, Enter chooses the shown one, Escape closes.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (window_state != window_states.open) return;
        int n = all_collections.Count;
        if (n > 0 && Input.GetKeyDown(KeyCode.RightArrow)) { chosen_index = (chosen_index + 1) % n; showCollection(); }
        else if (n > 0 && Input.GetKeyDown(KeyCode.LeftArrow)) { chosen_index = (chosen_index + n - 1) % n; showCollection(); }
        else if (Input.GetKeyDown(KeyCode.Return)) { clicks.Add("choose " + chosen_index); window_state = window_states.closed; }
        else if (Input.GetKeyDown(KeyCode.Escape)) window_state = window_states.closed;
    }

    private void showCollection()
    {
        if (txt_collection_name != null && chosen_index < all_collections.Count) txt_collection_name.text = all_collections[chosen_index];
    }
}
