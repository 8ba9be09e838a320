/*
 * Forwards a UI press to the reset-to-position input event in Telranex.Input.
 */
using UnityEngine;

public class ResetToPosButton : MonoBehaviour
{
    public void ResetToPos()
    {
        Telranex.Input.FirePressResetToPos();
    }
}
