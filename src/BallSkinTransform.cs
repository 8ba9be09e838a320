/*
 * Positions and spins the visible ball skin so it follows the physics ball and is replicated over
 * the network. Each physics step, the sync controller reads the ball's Rigidbody in
 * UpdateTransform, derives a spin axis and speed, and streams the axis and velocity through
 * OnPhotonSerializeView. Other clients rebuild the spin speed from the received axis length.
 * Teleports and new players trigger SyncPosRPC so remote copies jump to the exact position and
 * drop interpolation history. SpawnEvent tells listeners such as the trail that a model now
 * exists, after one-time setup of renderers, texture scrolls, halos and scale in OnInit.
 */
using Telranex;
using BayatGames.SaveGameFree.Serializers;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Scripting;

public class BallSkinTransform : SkinBase<BallSkinTransform>, IPunObservable
{
    [SerializeField] private GameObject ballPrefab;
    [SerializeField] private SoundPack _soundPack;
    [SerializeField] private GameObject _trailPrefab;
    [SerializeField] private float scaleMultiplier = 1; // Основные масштабы берутся с модельки
    [HideInInspector] public List<TextureScroll> textureScrolls = new List<TextureScroll>(); // Применяется для автоматизированного задания свойств скроллов
    [HideInInspector] public List<Renderer> meshRenderers;
    [HideInInspector] public List<Behaviour> halos; //Неоновые полоски
    public SoundPack SoundPack
    {
        get
        {
            return _soundPack;
        }
    }
    public GameObject TrailPrefab
    {
        get
        {
            return _trailPrefab;
        }
    }

    public float SkinScale { get; private set; }
    public Vector3 Velocity { get; private set; }
    /// <summary>
    /// Rotation multiplier chosen each step from BallManager: the ground value when grounded,
    /// otherwise the air value.
    /// </summary>
    [SerializeField][ReadonlyInspector] private float curMulty;

    [SerializeField] private bool clampRotationAxis = true; // Вращает ли шар WoT-style
    /// <summary>
    /// With switchRotType set, reaching velocityToSwitchRot switches to move-direction rotation, at
    /// most once per push.
    /// </summary>
    [SerializeField] private bool switchRotType = true;
    [SerializeField] private float velocityToSwitchRot = 5;

    public static event Action SpawnEvent;
    public static event Action EnableRotByMoveDirEvent;
    public static event Action SkinTeleportEvent;

    private Vector3 prevPos;
    private bool isRotByMoveDir;
    private bool isRotSwitched;
    private PhotonTransformView photonTransform;
    private Rigidbody ballRB;
    private BallMovement ballMovement;
    private BallReseter ballReseter;
    private BallPhysicMatChanger ballPhysicMatChanger;
    private GameObject ballGO;
    /// <summary>
    /// rotVector is the world spin axis scaled by spin speed, rotInc is the spin speed in degrees
    /// per second, and rotSum is the angle accumulated while the skin faces its velocity.
    /// </summary>
    private Vector3 rotVector;
    private float rotInc;
    private float rotSum;

    protected override void OnInit()
    {
        #region Поиск рендереров
        // Collects mesh and skinned renderers, inactive ones included, then drops any whose object
        // is named SkinReshotCrown_G.
        meshRenderers = new List<Renderer>(GetComponentsInChildren<MeshRenderer>(true));
        meshRenderers.AddRange(GetComponentsInChildren<SkinnedMeshRenderer>(true));
        meshRenderers.RemoveAll(x => x.gameObject.name == "SkinReshotCrown_G");
        #endregion

        #region Создание всех необходимых компонентов
        foreach (Renderer mR in meshRenderers)
        {
            // Renderers whose object name contains glow get no TextureScroll. Every other renderer
            // reuses or gains one, left disabled.
            if (mR.gameObject.name.ToLower().Contains("glow"))
                continue;
            TextureScroll tS = mR.GetComponent<TextureScroll>();
            if (tS == null)
                tS = mR.gameObject.AddComponent<TextureScroll>();
            tS.enabled = false;
            textureScrolls.Add(tS);
        }
        // Halo components are matched by type name because they are searched for through the
        // Behaviour base type.
        halos = new List<Behaviour>(GetComponentsInChildren<Behaviour>(true).Where(behaviour => behaviour.GetType().Name == "Halo"));
        #endregion
        SphereCollider sC = ballPrefab.GetComponent<SphereCollider>();
        // Example: a collider radius of 0.5 with scaleMultiplier 2 gives a uniform local scale of
        // 1.
        SkinScale = sC.radius * scaleMultiplier;
        transform.localScale = new Vector3(SkinScale, SkinScale, SkinScale);
        
        photonTransform = GetComponent<PhotonTransformView>();
        // Drops any interpolation history so the view does not blend from a stale position.
        photonTransform.ClearOldPositions();
        if (IsPotentialSyncController)
        {
            if (SceneManager.GetActiveScene().name != "Menu")
            {
                ballGO = BallSpawner.Ball;
                // If the physics ball is inactive, the skin hides itself as well; setup continues
                // anyway.
                if (!ballGO.activeSelf)
                    gameObject.SetActive(false);
                transform.position = BallSpawner.Ball.transform.position;
                ballReseter = ballGO.GetComponent<BallReseter>();
                ballMovement = ballGO.GetComponent<BallMovement>();
                ballPhysicMatChanger = ballGO.GetComponent<BallPhysicMatChanger>();
                ballRB = ballGO.GetComponent<Rigidbody>();
                // Snaps to the ball before the teleport and push handlers are attached.
                UpdateTransform();
                BallMovement.TeleportEvent += OnBallTeleport;
                BallReseter.ResetToPosEvent += OnBallTeleport;
                BallHoleBeh.UsingControlPointEvent += OnBallTeleport;
                BallHoleBeh.UsedControlPointEvent += OnBallTeleport;
                BallMovement.PushEvent += OnBallPush;
                NetworkManager.playerConnectEvent += OnPlayerConnect;
            }
        }
        if (SpawnEvent != null)
            SpawnEvent();
    }
    protected override void OnDestroyInherit()
    {
        BallReseter.ResetToPosEvent -= OnBallTeleport;
        BallMovement.TeleportEvent -= OnBallTeleport;
        BallHoleBeh.UsingControlPointEvent -= OnBallTeleport;
        BallHoleBeh.UsedControlPointEvent -= OnBallTeleport;
        BallMovement.PushEvent -= OnBallPush;
        NetworkManager.playerConnectEvent -= OnPlayerConnect;
    }

    protected override void OnSwitchBackupState()
    {
    }

    protected override void OnRestoreFromBackup()
    {
        transform.position = BackupInstance.transform.position;
        transform.rotation = BackupInstance.transform.rotation;
    }

    private void OnBallTeleport()
    {
        UpdateTransform();
        // The position is only sent when there is an owner. SkinTeleportEvent fires either way,
        // which makes trails clear their points.
        if (photonView.owner != null)
            RPC("SyncPosRPC", PhotonTargets.All, transform.position);
        if (SkinTeleportEvent != null)
            SkinTeleportEvent();
    }

    private void OnPlayerConnect(PhotonPlayer newPlayer)
    {
        if (photonView.owner != null)
            RPC("SyncPosRPC", PhotonTargets.All, transform.position);
    }

    [PunRPC]
    private void SyncPosRPC(Vector3 syncedPos)
    {
        Initialize();
        transform.position = syncedPos;
        // Clearing stored positions stops the transform view from interpolating between the old
        // spot and the teleported one.
        photonTransform.ClearOldPositions();
    }

    private void OnBallPush(BallMovement movement)
    {
        // Each push resets the rotation-mode flags, so the next fast shot can switch modes again.
        isRotByMoveDir = false;
        isRotSwitched = false;
    }

    private void FixedUpdate()
    {
        UpdateTransform(); // Обновляем трансформ динамического шара
    }

    private void UpdateTransform()
    {
        // The menu skin is not tied to a physics ball, so no following or spin happens here.
        if (SceneManager.GetActiveScene().name == "Menu")
        {
            isRotByMoveDir = true;
            return;
        }
        if (IsSyncController)
        {
            if (BallSpawner.Ball == null)
                return;
            transform.position = ballRB.transform.position;
            if (ballMovement.IsGrounded)
            {
                curMulty = ManagerBase<BallManager>.Instance.GrounfRotMulty;
            }
            else
            {
                curMulty = ManagerBase<BallManager>.Instance.RotMulty;
            }
            // Spin speed is the mean of linear and angular speed times the multiplier. Example:
            // velocity 4, angular 2 and multiplier 10 give (4+2)/2*10 = 30.
            rotInc = ((ballRB.velocity.magnitude + ballRB.angularVelocity.magnitude) / 2f) * curMulty;

            // On the ice material the spin is scaled further by IceRotMulty.
            if (ballPhysicMatChanger.CurPhysicMaterial == ballPhysicMatChanger.IcePhysMat)
            {
                rotInc *= ManagerBase<BallManager>.Instance.IceRotMulty;
            }

            rotVector = GetRotateAxis(ballRB.velocity).normalized * rotInc;
            Velocity = ballRB.velocity;
        }

        // A backup copy that is not the active backup mirrors LocalInstance's position and
        // rotation.
        if (IsBackupObj && !IsBackupState && LocalInstance != null)
        {
            transform.position = LocalInstance.transform.position;
            transform.transform.rotation = LocalInstance.transform.rotation;
        }

        // && binds tighter than ||, so while clampRotationAxis is set this branch runs every step.
        // Otherwise it runs only when switchRotType is on, speed reaches the threshold, and no
        // switch has happened since the last push.
        if (clampRotationAxis || switchRotType && Velocity.magnitude >= velocityToSwitchRot && !isRotSwitched)
        {
            // Setting transform.forward resets the orientation every step, so the applied spin
            // must be the accumulated angle rotSum rather than one step's increment.
            rotSum += rotInc * Time.fixedDeltaTime;
            if (Velocity != Vector3.zero)
            {
                transform.forward = Velocity;
                isRotSwitched = true;
                if (EnableRotByMoveDirEvent != null)
                {
                    EnableRotByMoveDirEvent();
                }
            }
            transform.Rotate(rotVector, -rotSum, Space.World);
            prevPos = transform.position;
            isRotByMoveDir = true;
        }
        else
        {
            isRotByMoveDir = false;
            // The skin keeps its current orientation and adds one step's worth of spin.
            transform.Rotate(rotVector, -rotInc * Time.fixedDeltaTime, Space.World);
        }
    }

    private Vector3 GetRotateAxis(Vector3 velocity)
    {
        // The horizontal velocity, turned by Rotate(90), becomes a flat axis with y set to zero;
        // vertical velocity does not contribute.
        Vector2 vect = new Vector2(velocity.x, velocity.z).Rotate(90);
        return new Vector3(vect.x, 0, vect.y);
    }

    #region PUN
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // Backup objects neither send nor read stream data.
        if (IsBackupObj) return;
        if (stream.isWriting)
        {
            stream.SendNext(rotVector);
            stream.SendNext(Velocity);
        }
        else
        {
            rotVector = (Vector3)stream.ReceiveNext();
            Velocity = (Vector3)stream.ReceiveNext();
            // rotVector was built as a normalized axis times rotInc, so its length gives back the
            // spin speed.
            rotInc = rotVector.magnitude;
        }
    }

    #endregion
}
