/*
 * Sets up one fish button in the live well list, showing the fish's name and enabling the button
 * when the fish has a recorded catch or "unlockall" is owned.
 */
using UnityEngine;
using UnityEngine.UI;
using Rebar;

public class LiveWellRecordDisplayer : MonoBehaviour
{
    public Fish Fish { get; private set; }
    public FishCaughtData.FishCaughtEntry Record { get; private set; }
    
    public void Initialize(SaveGame saveGame, Fish fish)
    {
        Fish = fish;
        // Record is null when no catch of this fish is found on any lake, which disables the
        // button below.
        Record = saveGame.GameData.Fish.GetLargestFishAcrossAllLakes(fish.ID);

        GetComponentInChildren<Text>().text = fish.Name;

        GetComponent<Button>().interactable = (Record != null) || saveGame.Inventory.OwnAny("unlockall");
    }
}
