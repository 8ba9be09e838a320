/*
 * Rooms-list button that receives window state changes and ignores them.
 */
using Photon;
using UnityEngine;

public class RoomsListButton : PunBehaviour, IWindowChild
{
    public void WindowChangeState(bool _enabled) {
    }
}
