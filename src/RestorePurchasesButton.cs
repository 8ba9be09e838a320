/*
 * Hides its own game object as soon as the UI is initialized.
 */
using UnityEngine;

public class RestorePurchasesButton : MonoBehaviour, IInitializableUI
{
	public void OnInitializeUI()
    {
        gameObject.SetActive(false);
    }
}
