/*
 * Toggles the drone freeze state on the scene's BallScreenshotsHelper when called.
 */
using UnityEngine;

public class FreezeButton : MonoBehaviour
{
    BallScreenshotsHelper screenshotsHelper;
    public void Freeze()
    {
        // The helper is looked up on the first call, then cached.
        if (screenshotsHelper == null)
        {
            screenshotsHelper = FindObjectOfType<BallScreenshotsHelper>();
        }
        screenshotsHelper.SwitchDroneFreezeState();
    }
}
