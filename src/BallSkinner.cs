/*
 * Creates the networked pieces of the player's ball skin (drone, trail and effects) plus a local
 * collision sound object, and tears them down again. Init spawns them, and joining a room destroys
 * and respawns them. Destruction goes through each skin type's LocalInstance and BackupInstance,
 * using a plain Destroy in the Menu scene and PhotonNetwork.Destroy elsewhere.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class BallSkinner : MonoBehaviour, IInitializable, IRestartable
{
    [SerializeField]
    GameObject ballShadowPrefab;
    [SerializeField]
    GameObject ballEffectsPrefab;

    BallSkinSound curSound;
    int syncCount;

    public void Init()
    {
        SpawnSkinParts();

        NetworkManager.JoinRoomEvent += NetworkManager_OnJoinRoom;
    }

    private void OnDestroy()
    {
        NetworkManager.JoinRoomEvent -= NetworkManager_OnJoinRoom;
    }

    void NetworkManager_OnJoinRoom(NetworkManager.JoinRoomType joinType)
    {
        UnspawnSkinParts();
        SpawnSkinParts();
    }

    private void OnCollisionEnter(Collision collision)
    {
        // Collision sounds play only once SpawnSkinParts has created the sound object.
        if (curSound != null)
        {
            curSound.PlayCollisionSound(collision);
        }
    }

    private void SpawnSkinParts()
	{
        // WorkshopManager chooses the drone prefab, random or current, and it is created by name
        // through PhotonNetwork.Instantiate; the trail prefab comes from the spawned drone's
        // BallSkinTransform.
        var drone = WorkshopManager.Instance.isRandomDrone ? PhotonNetwork.Instantiate(WorkshopManager.Instance.RandomDronePrefab.name, transform.position, transform.rotation, 0) : PhotonNetwork.Instantiate(WorkshopManager.Instance.CurDronePrefab.name, transform.position, transform.rotation, 0);
        BallSkinTransform skinTransform = drone.GetComponent<BallSkinTransform>();
        var trail = PhotonNetwork.Instantiate(skinTransform.TrailPrefab.name, transform.position, Quaternion.identity, 0);

        var effects = PhotonNetwork.Instantiate(ballEffectsPrefab.name, transform.position, Quaternion.identity, 0);

        // Created only when none exists, so a respawn after UnspawnSkinParts(false) keeps the
        // existing sound instead of adding another; it is parented under the shared BallSkin
        // object.
        if (curSound == null)
        {
            var soundGO = Resources.Load("BallSound") as GameObject;
            curSound = Instantiate(soundGO, transform.position, Quaternion.identity).GetComponent<BallSkinSound>();
            curSound.transform.SetParent(BallSpawner.BallSkin.transform);
        }
    }

    public void UnspawnSkinParts(bool destroyBackup = true)
    {
        // With destroyBackup false, only the live local instances are removed; backups and the
        // sound object stay.
        DestroySkinObj<BallSkinTransform>(destroyBackup);
        DestroySkinObj<BallSkinTrail>(destroyBackup);
        DestroySkinObj<BallSkinEffects>(destroyBackup);
        DestroySkinObj<SkinReshotCrown>(destroyBackup);

        if (curSound != null & destroyBackup)
        {
            Destroy(curSound.gameObject);
            curSound = null;
        }
    }

    /// <summary>
    /// T names its own SkinBase&lt;T&gt;, so each skin type has its own static LocalInstance and
    /// BackupInstance.
    /// </summary>
    public static void DestroySkinObj<T>(bool destroyBackup = true) where T : SkinBase<T>
    {
        var skinObj = SkinBase<T>.LocalInstance;
        if (skinObj != null)
        {
            // In the Menu scene a plain Destroy is used; elsewhere PhotonNetwork.Destroy removes
            // the networked object.
            if (SceneManager.GetActiveScene().name == "Menu")
            {
                Destroy(skinObj.gameObject);
            }
			else
			{
                PhotonNetwork.Destroy(skinObj.gameObject);
            }
        }

        if (destroyBackup)
        {
            var backupObj = SkinBase<T>.BackupInstance;
            if (backupObj != null)
            {
                // Backups are destroyed locally with a plain Destroy.
                Destroy(backupObj.gameObject);
            }
        }
    }

    public void Restart()
	{

	}
}
