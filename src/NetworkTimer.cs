/*
 * Keeps one shared network clock for the scene. The instance is set either by Start or by the
 * first Instance access, and Init runs only once. It copies Photon's server time and, in realtime
 * mode or outside an online room, adds the realtime elapsed since the last copy. It subscribes to
 * room-join events so it can resync on a fresh join but not on a reconnect.
 */
using UnityEngine;

public class NetworkTimer : MonoBehaviour
{
    private static NetworkTimer _instance;

    [SerializeField]
    [Header("Частота синх. с фотоном")]
    private double syncFrequencySec = 5;
    [SerializeField]
    [ReadonlyInspector]
    private double time;
    [SerializeField]
    private bool useRealtime;
    private double syncedTime;
    private double lastSyncTime;
    private bool invalidSync;


    public static NetworkTimer Instance
    {
        get
        {
            if (_instance == null)
            {
                // The first access before Start finds and initialises the scene object, so Start
                // then skips its own Init.
                _instance = FindObjectOfType<NetworkTimer>();
                _instance.Init();
            }

            return _instance;
        }
    }


    private void Start()
    {
        if (_instance == null)
        {
            Init();
            _instance = this;
        }
    }

    private void Init()
    {
        syncedTime = 0f;
        lastSyncTime = Time.realtimeSinceStartup;
        SyncTime();

        NetworkManager.JoinRoomEvent += OnJoinRoom;
    }

    private void OnDestroy()
    {
        NetworkManager.JoinRoomEvent -= OnJoinRoom;
    }

    private void OnJoinRoom(NetworkManager.JoinRoomType joinType)
    {
        if (joinType != NetworkManager.JoinRoomType.Reconnect)
            SyncTime();
    }

    private void Update()
    {
        // Resyncs every syncFrequencySec seconds in realtime mode, and also on every frame while
        // the last sync read a zero time.
        if ((useRealtime && (Time.realtimeSinceStartup > lastSyncTime + syncFrequencySec)) || invalidSync)
            SyncTime();
    }

    private bool SyncTime()
    {
        // Для безопасного Update()
        if (!PhotonNetwork.offlineMode && PhotonNetwork.inRoom)
        {
            syncedTime = PhotonNetwork.time;
            lastSyncTime = Time.realtimeSinceStartup;
            // Photon reports zero when it has no server time yet, so the flag makes Update retry
            // the sync.
            invalidSync = PhotonNetwork.time == 0;

            return true;
        }

        return false;
    }


    public double GetTime()
    {
        // The time is extrapolated from the last sync. For example, if time 100.0 was synced at
        // realtime 20 and realtime is now 23, the result is 103.0.
        if (useRealtime || PhotonNetwork.offlineMode || (!PhotonNetwork.offlineMode && !PhotonNetwork.inRoom))
            return syncedTime + Time.realtimeSinceStartup - lastSyncTime;

        return PhotonNetwork.time;
    }
}
