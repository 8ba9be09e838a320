/*
 * Counts MusicController.SyncEvent raises and writes the running total to the first child Text;
 * OnInitializeUI must run first, since it finds the Text and subscribes.
 */
using UnityEngine;
using UnityEngine.UI;

public class SyncCount : MonoBehaviour, IInitializableUI
{
    Text text;
    int syncCount;

    public void OnInitializeUI()
    {
        text = GetComponentInChildren<Text>();
        MusicController.SyncEvent += MusicSyncronizer_SyncEvent;
    }

    private void OnDestroy()
    {
        MusicController.SyncEvent -= MusicSyncronizer_SyncEvent;
    }

    private void MusicSyncronizer_SyncEvent()
    {
        syncCount++;
        text.text = syncCount.ToString();
    }
}
