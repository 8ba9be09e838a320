/*
 * GetPremiumButton labels itself by the purchased premium tier: get premium when none, upgrade for
 * other tiers, and hidden at Legendary. It re-checks the tier on each UpgradePremiumEvent and
 * opens PremiumWindow when pressed. PremiumPanel shows the player's nickname on init and on each
 * enable.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class GetPremiumButton : MonoBehaviour, IInitializableUI {
    [SerializeField] private Localize premiumText;
    public Window prevWindow;

    public void OnInitializeUI() {
        switch (ManagerBase<IAPManager>.Instance.PurchasedPremium) {
            case PremiumType.None:
                premiumText.SetTerm("GetPremiumButtonText");
                break;

            case PremiumType.Legendary:
                gameObject.SetActive(false);
                break;
            
            default:
                premiumText.SetTerm("UpgradePremiumButtonText");
                break;
        }
        // Subscribed after the initial label is set; later tier changes go through
        // OnUpgradePremium, which applies the same rules.
        IAPManager.UpgradePremiumEvent += OnUpgradePremium;
    }

    private void OnDestroy() {
        IAPManager.UpgradePremiumEvent -= OnUpgradePremium;
    }

    public void OpenPremiumWindow() {
        // Without a prevWindow the parameterless Open is used; otherwise that window is passed to
        // PremiumWindow.
        if (prevWindow == null) {
            PremiumWindow.Instance.Open();
        } else {
            PremiumWindow.Instance.Open(prevWindow);
        }
    }

    private void OnUpgradePremium() {
        switch (ManagerBase<IAPManager>.Instance.PurchasedPremium) {
            case PremiumType.None:
                premiumText.SetTerm("GetPremiumButtonText");
                break;

            case PremiumType.Legendary:
                gameObject.SetActive(false);
                break;

            default:
                premiumText.SetTerm("UpgradePremiumButtonText");
                break;
        }
    }
}

public class PremiumPanel : MonoBehaviour, IInitializableUI {    
    [SerializeField] private Text nickNameText;

    public void OnInitializeUI() {
        SetNickName();
    }

    private void OnEnable() {
        // might be m.b. after singleton destruction
        if (!Managers.IsExist) {
            return;
        }
        SetNickName();
    }

    private void SetNickName() {
        var nick = ManagerBase<SettingsManager>.Instance.nickName;
        // An empty or null nickname falls back to the default nickname.
        if (string.IsNullOrEmpty(nick)) {
            nick = ManagerBase<SettingsManager>.Instance.defaultNickName;
        }
        nickNameText.text = nick;
    }
}
