/*
 * Shows hits left, or ∞ for endless hits, and hits made, both read from LevelRestarter.Instance.
 * The text is refreshed on hit-count updates, on setting a control point, on scene load and on
 * level restart. The panel is active either only in offline mode or only online, depending on
 * isOfflinePanel, and this is rechecked whenever multiplayer is switched. OnInitializeUI
 * subscribes to the events and OnDestroy removes the subscriptions.
 */
using Telranex;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


public class HitCounterPanel : MonoBehaviour, IInitializableUI {
    [SerializeField] Text hitsLeftText;
    [SerializeField] Text hitsMadeText;
    /// <summary>
    /// True keeps the panel active only when PhotonNetwork.offlineMode is on; false keeps it active
    /// only when that mode is off.
    /// </summary>
    [SerializeField] bool isOfflinePanel = true;

    bool isAllLevelsPassed;

    public void OnInitializeUI() {
        LevelRestarter.UpdateHitsCountEvent += OnRestarterUpdate;
        // The restarter may not exist yet; in that case the first update event fills the texts
        // later.
        if ( LevelRestarter.Instance != null ) {
            OnRestarterUpdate();
        }
        NetworkManager.SwitchMultiplayerEvent += UpdatePanelState;
        BallHoleBeh.SetControlPointEvent += OnSetControlPoint;
        SceneManager.sceneLoaded += OnSceneLoaded;
        LevelRestarter.restartLevelEvent += OnRestartLevel;
        UpdatePanelState();
    }

    private void UpdatePanelState() {
        if ( isOfflinePanel ) {
            gameObject.SetActive( PhotonNetwork.offlineMode );
        } else {
            gameObject.SetActive( !PhotonNetwork.offlineMode );
        }
    }

    void OnDestroy() {
        
        LevelRestarter.UpdateHitsCountEvent -= OnRestarterUpdate;
        NetworkManager.SwitchMultiplayerEvent -= UpdatePanelState;
        BallHoleBeh.SetControlPointEvent -= OnSetControlPoint;
        SceneManager.sceneLoaded -= OnSceneLoaded;
        LevelRestarter.restartLevelEvent -= OnRestartLevel;
    }

    private void OnSceneLoaded( Scene scene, LoadSceneMode mode ) {
        isAllLevelsPassed = GameProgressManager.Instance.IsAllLevelsPassed;
        if ( LevelRestarter.Instance != null ) {
            OnRestarterUpdate();
        }
    }

    private void OnRestartLevel() {
        isAllLevelsPassed = GameProgressManager.Instance.IsAllLevelsPassed;
        OnRestarterUpdate();
    }

    /// <summary>
    /// Expects LevelRestarter.Instance to be set; only the init and scene-load paths check it
    /// first.
    /// </summary>
    private void OnRestarterUpdate() {
        if ( LevelRestarter.Instance.HaveEndlessHits() ) {
            hitsLeftText.text = "∞";
        } else {
            hitsLeftText.text = LevelRestarter.Instance.HitsLeft.ToString();
        }

        hitsMadeText.text = LevelRestarter.Instance.curHits.ToString();
    }

    private void OnSetControlPoint( GolfHole golfHole ) {
        OnRestarterUpdate();
    }
}
