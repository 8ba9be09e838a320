/*
 * Implements the UI initialization callback with a body that does nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class PurchaseButton : MonoBehaviour, IInitializableUI
{
    public void OnInitializeUI()
    {
    }
}
