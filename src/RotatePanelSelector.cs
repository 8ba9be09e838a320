/*
 * Shows the PC rotate panel and hides the mobile one at UI initialization.
 */
using UnityEngine;

public class RotatePanelSelector : MonoBehaviour, IInitializableUI
{
    [SerializeField] private GameObject mobileRotatePanel;
    [SerializeField] private GameObject pcRotatePanel;

    public void OnInitializeUI()
    {
        mobileRotatePanel.SetActive(false);
        pcRotatePanel.SetActive(true);
    }
}
