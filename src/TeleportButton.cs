/*
 * Sends a teleport request for the given key number, then closes the teleport panel through its
 * open button.
 */
using UnityEngine;

public class TeleportButton : MonoBehaviour
{
    [SerializeField] private TeleportsOpenButton tpOpenButton;

    public void Teleport(int keyboardButton)
    {
        Telranex.Input.FirePressTeleportEvent(keyboardButton);
        tpOpenButton.ClosePanel();
    }
}
