using UnityEngine;

//--------------------------------------------------------------------
/// <summary>
/// Окыючает/отключает сетевое соединение при переходах между окнами.
/// Сейчас присоединение упразднено.
/// </summary>
//--------------------------------------------------------------------
public class NetworkConnectionHelper : MonoBehaviour {

    // отключить соединение, если долгое время игрок проводит вне окон армии, редактора уровней и комнат для ППУ
    [SerializeField] private float disconnectWhenOutPPUTimeMin = 5f;
    /// <summary>
    /// Realtime stamp taken when the main menu opens; the idle timeout is counted from it, so it
    /// keeps running while the game is paused or time-scaled.
    /// </summary>
    private float ppuModeDisableTime;

    private bool isPPUMode;

    //--------------------------------------------------------------------
    private void Start() {
        Window.WindowOpenedEvent += OnWindowOpened;
        // следим за событием запуска игры из уровня и редактора, когда не нужно менять окно для этого
        GameStarterFromLevel.startFromLevelEvent += OnStartFromLevel;

        // проверяем ситуацию, когда игра стартует из редактора или из миссии
        // тогда окно вообще не сменится и просто подключаемся в ворлд интересов, по той же логике, что и при смене окон
        GameStarterFromLevel gsfl = FindObjectOfType<GameStarterFromLevel>();
        if (gsfl != null && gsfl.IsStartFromLevel) {
            OnStartFromLevel(gsfl);
            return;
        }
    }

    //--------------------------------------------------------------------
    private void OnDestroy() {
        Window.WindowOpenedEvent -= OnWindowOpened;

        GameStarterFromLevel.startFromLevelEvent -= OnStartFromLevel;
    }

    //--------------------------------------------------------------------
    private void OnStartFromLevel(GameStarterFromLevel gameStarterFromLevel) {
        // Starting from a level or the editor never changes the window, so the connection is kept
        // by setting the flag directly.
        isPPUMode = true;
    }

    //--------------------------------------------------------------------
    // keep track of curr window
    private void OnWindowOpened(Window prevWindow) {
        // Only the main menu starts the idle timer; windows other than these three leave the flag
        // as it was.
        if (Window.CurWindow == MenuWindow.Instance) {
            isPPUMode = false;
            ppuModeDisableTime = Time.realtimeSinceStartup;
        } else if (Window.CurWindow == CampaignWindow.Instance || 
                       Window.CurWindow == RoomsListWindow.Instance) {
            isPPUMode = true;
        }
    }

    //--------------------------------------------------------------------
    private void Update() {
        // Disconnects once the menu has been open longer than the limit, e.g. 5 minutes gives 300
        // seconds. The check skips while a disconnect is already running and in offline mode, so
        // Disconnect is not called again every frame.
        if (!isPPUMode && Time.realtimeSinceStartup > ppuModeDisableTime + disconnectWhenOutPPUTimeMin*60f &&
            PhotonNetwork.connected && NetworkManager.Instance.Operation != Telranex.Network.NetworkOperation.ID.Disconnect && !PhotonNetwork.offlineMode) {
            NetworkManager.Instance.Disconnect(null);
        }
    }
}
