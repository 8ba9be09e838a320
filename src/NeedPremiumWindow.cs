/*
 * Window shown when premium is required. It remembers the window that was current when it opened,
 * passes that window to the premium button, and reopens it on Back.
 */
using UnityEngine;

public class NeedPremiumWindow : Window
{
    public static NeedPremiumWindow Instance { get; private set; }

    [SerializeField] private GetPremiumButton premiumButton;
    private Window prevWindow;

    protected override void OnInit()
    {
        if (Instance == this)
        {
            return;
        }

        Instance = this;


    }

    public void Open()
    {
        prevWindow = Window.CurWindow;
        premiumButton.prevWindow = prevWindow;
        base.Open();
    }

    public void Back()
    {
        prevWindow.Open();
    }
}
