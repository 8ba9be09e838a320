/*
 * Sends a continuous zoom delta while held: the press and release handlers set a flag, and Update
 * sends one frame-scaled step per frame. Zoom-in buttons send negative deltas, zoom-out buttons
 * positive ones.
 */
using UnityEngine;

public class ZoomButton : MonoBehaviour 
{
    [SerializeField] private bool isZoomInButton = true;
    [SerializeField] private float zoomAmount = 1;

    private bool isButtonDown;

    private void AddZoom()
    {
        if (isZoomInButton)
        {
            // Scaled by frame time, so zoomAmount is per second: 1 at 60 fps sends about 0.0167
            // each frame.
            Telranex.Input.FireSendZoomDelta(-zoomAmount * Time.deltaTime);
        }
        else
        {
            Telranex.Input.FireSendZoomDelta(zoomAmount * Time.deltaTime);
        }
    }

    public void ButtonDownAddZoom()
    {
        isButtonDown = true;
    }

    public void ButtonUpAddZoom()
    {
        isButtonDown = false;
    }

    private void Update()
    {
        if (isButtonDown)
        {
            AddZoom();
        }
    }
}
