/*
 * Shows an ad through Unity Advertisements when its handler is called.
 */
using UnityEngine;
using UnityEngine.Advertisements;

public class ShowAdButton : MonoBehaviour
{
    public void ShowAd()
    {
        Advertisement.Show();
    }
}
