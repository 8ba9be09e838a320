using System;
using UnityEngine;

/// <summary>
/// Base of every screen. One window is open at a time: opening one closes the previous one.
/// </summary>
public abstract class Window : MonoBehaviour, IInitializableUI
{
    public static Window CurWindow { get; private set; }

    /// <summary>
    /// Raised after a window opens, with the window that was open before it.
    /// </summary>
    public static event Action<Window> WindowOpenedEvent;

    public bool IsOpened => CurWindow == this;

    protected abstract void OnInit();

    public void OnInitializeUI()
    {
        OnInit();
    }

    public void Open()
    {
        var prevWindow = CurWindow;
        CurWindow = this;
        if (prevWindow != null && prevWindow != this)
        {
            prevWindow.ChangeState(false);
        }
        ChangeState(true);
        WindowOpenedEvent?.Invoke(prevWindow);
    }

    void ChangeState(bool windowEnabled)
    {
        gameObject.SetActive(windowEnabled);
        foreach (var child in GetComponentsInChildren<IWindowChild>(true))
        {
            child.WindowChangeState(windowEnabled);
        }
    }
}
