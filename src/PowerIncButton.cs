/*
 * Changes shot power while pressed: one step on press, then one step per frame until release, each
 * passed to ShootButton.IncPower.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PowerIncButton : MonoBehaviour, IInitializableUI
{
    /// <summary>
    /// Percent per second; negative values lower the power.
    /// </summary>
    [SerializeField, Header("Скорость изменения силы удара (проц. за сек.)"), Range(-100, 100)] private float changeValueSpeed = 2;

    [SerializeField] private ShootButton shootButton;

    private bool isPointerDown;

    public void OnInitializeUI()
    {
    }

    public void OnPointerDown(BaseEventData baseEventData)
    {
        isPointerDown = true;
        IncBallPower();
    }

    public void OnPointerUp(BaseEventData baseEventData)
    {
        isPointerDown = false;
    }

    private void Update()
    {
        if (isPointerDown)
        {
            IncBallPower();
        }
    }

    private void IncBallPower()
    {
        // Converts percent per second into a fraction for this frame: 2 at 60 fps gives about
        // 0.00033, which ShootButton scales back up by 100.
        float value = changeValueSpeed * Time.deltaTime / 100;
        shootButton.IncPower(value);
    }
}
