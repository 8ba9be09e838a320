/*
 * Displays the current coin balance, set once at UI initialization and again on every coin change
 * event until the panel is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

public class CoinsPanel : MonoBehaviour, IInitializableUI
{
    [SerializeField] private Text text;

    public void OnInitializeUI()
    {
        MoneyManager.coinsChangedEvent += OnChangeCoins;
        UpdateCoinsText();
    }

    private void OnDestroy()
    {
        // Unsubscribing keeps the static event from calling into a destroyed panel.
        MoneyManager.coinsChangedEvent -= OnChangeCoins;
    }

    private void OnChangeCoins()
    {
        UpdateCoinsText();
    }

    void UpdateCoinsText()
    {
        text.text = ManagerBase<MoneyManager>.Instance.GetCoinsAsString(7, ManagerBase<MoneyManager>.Instance.CurCoins);
    }
}
