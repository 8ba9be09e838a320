/*
 * Drives the TrackingCamera from a fixed point, camPosGO, toward the spawned ball on each physics
 * step while this controller is active. The camera is found by the MainCamera tag, or later
 * through the camera spawn event. The ball is taken from BallSpawner at once or when it spawns.
 * While active, it also shrinks every SkinReshotCrown to zero and restores their scale when
 * disabled.
 */
using UnityEngine;

[RequireComponent(typeof(CamTrigger))]
public class TrackingCamController : CamControllerBase
{
    /// <summary>
    /// Multiplied by fixedDeltaTime, e.g. 0.1 × 0.02 gives 0.002 of the remaining gap per physics
    /// step.
    /// </summary>
    [SerializeField, Header("Скорость лерпа")]
    private float lerpSpeed = 0.1f;

    private TrackingCamera trackingCam;
    private DirCamera dirCam;

    [SerializeField]
    private GameObject camPosGO;
    private Collider col;
    private CamTrigger myTrigger;

    private GameObject ballGO;

    void Start()
    {
        GameObject mainCam = GameObject.FindWithTag("MainCamera");

        if (mainCam != null)
        {
            trackingCam = mainCam.GetComponent<TrackingCamera>();
            dirCam = mainCam.GetComponent<DirCamera>();
        }
        else
        {
            // The main camera does not exist yet, so the references are filled in when it spawns.
            BallCameraSpawner.spawnCameraEvent += OnSpawnCamera;
        }

        myTrigger = GetComponent<CamTrigger>();
        col = GetComponent<Collider>();

        // Subscribes only if the ball has not spawned yet; otherwise it reads the ball now.
        if (BallSpawner.Ball == null)
        {
            BallSpawner.SpawnBallEvent += OnSpawnBall;
        }
        else
        {
            OnSpawnBall(BallSpawner.Ball);
        }

        SkinReshotCrown.SpawnEvent += OnSkinReshotCrownSpawn;
    }

    void OnSpawnCamera()
    {
        GameObject mainCam = GameObject.FindWithTag("MainCamera");
        trackingCam = mainCam.GetComponent<TrackingCamera>();
        dirCam = mainCam.GetComponent<DirCamera>();
    }

    private void OnDestroy()
    {
        BallCameraSpawner.spawnCameraEvent -= OnSpawnCamera;

        BallSpawner.SpawnBallEvent -= OnSpawnBall;

        SkinReshotCrown.SpawnEvent -= OnSkinReshotCrownSpawn;
    }

    void OnSpawnBall(GameObject ballGO)
    {
        // Reads BallSpawner.Ball rather than the event argument.
        this.ballGO = BallSpawner.Ball;
    }

    void OnSkinReshotCrownSpawn()
    {
        // Crowns spawned while this view is active are hidden as well.
        if (IsControllerEnabled)
        {
            SkinReshotCrown.instances.ForEach(x => x.SwitchCrownScale(SkinReshotCrown.SwitchScaleMode.ToZero));
        }
    }

    private void FixedUpdate()
    {
        if (IsControllerEnabled && ballGO != null && trackingCam != null)
        {
            trackingCam.UpdateCamPos(lerpSpeed * Time.fixedDeltaTime, lerpSpeed * Time.fixedDeltaTime, camPosGO.transform.position, ballGO.transform.position);
        }
    }

    protected override void EnableCam()
    {
        if (trackingCam != null)
        {
            trackingCam.EnableCam();
        }

        SkinReshotCrown.instances.ForEach(x => x.SwitchCrownScale(SkinReshotCrown.SwitchScaleMode.ToZero));
    }

    protected override void DisableCam()
    {
        if (trackingCam != null)
        {
            trackingCam.DisableCam();
        }

        SkinReshotCrown.instances.ForEach(x => x.SwitchCrownScale(SkinReshotCrown.SwitchScaleMode.ToStartScale));
    }

    public override void InstantMoveCamPos()
    {
        if (trackingCam != null)
        {
            // Assumes ballGO is already set.
            trackingCam.UpdateCamPos(1f, 1f, camPosGO.transform.position, ballGO.transform.position);
        }
    }
}
