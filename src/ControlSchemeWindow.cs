/*
 * Shows the control scheme once, the first time the game window opens, for players who have not
 * yet passed level 1. It remembers the game window so that going back returns there.
 */
using UnityEngine;

public class ControlSchemeWindow : Window
{
    public static ControlSchemeWindow Instance { get; private set; }
    [HideInInspector] public Window prevWindow;

    protected override void OnInit()
    {
        Instance = this;
        var passStates = ManagerBase<GameProgressManager>.Instance.levelsPassState;
        // With no saved progress at all, the player counts as new and the hook is installed.
        if (passStates == null || passStates.Count == 0)
        {
            Window.WindowOpenedEvent += OnWindowOpened;
            return;
        }

        var firstLevelPassState = passStates.Find(x => x.levelNumber == 1);
        if (firstLevelPassState == null)
        {
            // If other entries exist but level 1 has none, the window is never shown
            // automatically.
            return;
        }

        if (!firstLevelPassState.IsLevelPassed)
        {
            Window.WindowOpenedEvent += OnWindowOpened;
        }
    }   

    private void OnWindowOpened(Window prevWindow)
    {
        if (GameWindow.Instance.IsOpened)
        {
            this.prevWindow = GameWindow.Instance;
            Open();
            // Unsubscribing after the first showing stops it from reappearing on later window
            // changes.
            Window.WindowOpenedEvent -= OnWindowOpened;
        }
    }

    private void OnDestroy()
    {
        Window.WindowOpenedEvent -= OnWindowOpened;
    }

    public void OpenPrevWindow()
    {
        prevWindow.Open();
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            OpenPrevWindow();
        }
    }
}
