/*
 * Shows the drone prefab chosen by WorkshopManager as a child of this object, sized from the ball
 * prefab's collider radius. It refreshes at Start and again whenever SaveManager reports that
 * loading has ended. A change is applied only while prevSkin is null; otherwise the request is
 * kept and retried from Update. Before a new drone is instantiated, the existing skin objects are
 * destroyed through BallSkinner.
 */
using UnityEngine;

public class MenuBallSkinner : MonoBehaviour
{
    [SerializeField] private GameObject ballPrefab;
    [SerializeField] private GameObject shadowGO;

    private GameObject droneGO;
    /// <summary>
    /// The collider radius is used directly as the uniform local scale of each drone instance.
    /// </summary>
    private float ballScale;
    private BallSkinTransform prevSkin;
    private GameObject delayedNextDronePrefab;

    private void Start()
    {
        ballScale = ballPrefab.GetComponent<SphereCollider>().radius;
        SaveManager.LoadEndEvent += OnLoadEnd;
        UpdateBall();
    }

    private void OnDestroy()
    {
        SaveManager.LoadEndEvent -= OnLoadEnd;
    }

    private void OnLoadEnd()
    {
        UpdateBall();
    }

    private void UpdateBall()
    {
        ChangeDrone(WorkshopManager.Instance.CurDronePrefab);
    }

    public bool CanChangeDrone()
    {
        return prevSkin == null;
    }

    private void Update()
    {
        if (CanChangeDrone() && delayedNextDronePrefab != null)
        {
            ChangeDrone(delayedNextDronePrefab);
        }
    }
    public void ChangeDrone(GameObject dronePrefab)
    {
        if (!CanChangeDrone())
        {
            // Only the latest deferred prefab is kept; an earlier pending request is replaced.
            delayedNextDronePrefab = dronePrefab;
            return;
        }
        // Clears the pending request once it is being applied, so Update does not apply it again.
        if (dronePrefab == delayedNextDronePrefab)
        {
            delayedNextDronePrefab = null;
        }
        // Captured before the old skin objects are destroyed below.
        prevSkin = BallSkinTransform.LocalInstance;
        BallSkinner.DestroySkinObj<BallSkinTransform>(true);
        BallSkinner.DestroySkinObj<SkinReshotCrown>(true);
        droneGO = Instantiate(dronePrefab, transform);
        droneGO.transform.localPosition = Vector3.zero;
        droneGO.transform.localRotation = Quaternion.identity;
        droneGO.transform.localScale = Vector3.one * ballScale;
        var skinTransform = dronePrefab.GetComponent<BallSkinTransform>();
    }
}
