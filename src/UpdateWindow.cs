/*
 * Singleton window that returns to prevWindow from its back action or when Escape is pressed.
 */
using UnityEngine;

public class UpdateWindow : Window
{
    public static UpdateWindow Instance
    {
        get;
        private set;
    }
    [HideInInspector]
    public Window prevWindow;

    protected override void OnInit()
    {
        if (Instance == this)
            return;

        Instance = this;
    }

    public void OpenPrevWindow()
    {
        prevWindow.Open();
    }

    void Update()
    {
        // Checked each frame while this component is active and enabled.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            OpenPrevWindow();
        }
    }
}
