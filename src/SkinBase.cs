/*
 * Builds networked ball cosmetics on Unity and Photon. A generic base keeps a static registry per
 * skin type and tells the local copy apart from a hidden backup copy. It routes calls either
 * through Photon RPC or by direct reflection when offline, in the menu or on the backup. When
 * PlayerTTL is positive, the local skin instantiates a backup from Resources under the ball skin;
 * reconnect events reveal that backup and switch it into controller state until the reconnect
 * ends. The crown follows the ball model and toggles visibility through a player property, while
 * the reshot part scrolls and dissolves its texture after timed ball pushes.
 */
using Telranex.Network;
using Photon;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;


/// <summary>
/// Subclasses pass themselves as ChildClass, so instances, LocalInstance and BackupInstance are
/// separate for every concrete skin type; the four abstract hooks are called from Initialize,
/// OnDestroy and the reconnect handlers.
/// </summary>
public abstract class SkinBase<ChildClass> : PunBehaviour where ChildClass : SkinBase<ChildClass>
{
    /// <summary>
    /// Shared registry of every initialized object of this type across all players; entries are
    /// added in Initialize and removed, along with destroyed null entries, in OnDestroy.
    /// </summary>
    public static List<ChildClass> instances = new List<ChildClass>();
    /// <summary>
    /// Stays cached until the referenced object is destroyed, after which Unity's null comparison
    /// makes the getter search the registry again.
    /// </summary>
    static ChildClass localInstance;
    public static ChildClass _backupInstance;
    /// <summary>
    /// Declared methods of the concrete type keyed by name, used by RPC for direct invocation;
    /// overloads sharing a name would make Add throw.
    /// </summary>
    Dictionary<string, MethodInfo> methods;

    /// <summary>
    /// Appended to the backup's name so it no longer matches the prefab name, and checked in
    /// Initialize to choose plain Destroy over PhotonNetwork.Destroy.
    /// </summary>
    const string BACKUP_POSTFIX = "_Backup";

    protected abstract void OnInit();
    protected abstract void OnRestoreFromBackup();
    protected abstract void OnDestroyInherit();
    protected abstract void OnSwitchBackupState();

    public static ChildClass LocalInstance
    {
        get
        {
            if (localInstance == null )
            {
                // First registered object that is owned locally or has no owner and is not the
                // backup; in the Menu scene the scene condition alone matches, so the first entry
                // is returned.
                localInstance = instances.Find(x => (x.photonView.isMine || x.photonView.owner == null) && !x.IsBackupObj || SceneManager.GetActiveScene().name == "Menu");
            }

            return localInstance;
        }
    }

    public static ChildClass BackupInstance
    {
        get
        {
            if (_backupInstance == null)
            {
                _backupInstance = instances.Find(x => x.IsBackupObj);
            }

            return _backupInstance;
        }
    }

    /// <summary>
    /// Set in Initialize: true for an object with no owner and view ID 0 outside the Menu scene,
    /// which is how the locally instantiated backup copy looks.
    /// </summary>
    public bool IsBackupObj { get; set; }

    /// <summary>
    /// True only between OnReconnectStart and OnReconnectEnd, and only on the backup object.
    /// </summary>
    protected bool IsBackupState { get; private set; }
    /// <summary>
    /// Always true offline; otherwise true for the owner's non-backup object, or for the backup
    /// while it is in backup state during a reconnect.
    /// </summary>
    protected bool IsSyncController
    {
        get
        {
            if (PhotonNetwork.offlineMode || (!IsBackupObj && photonView.isMine))
            {
                return true;
            }
            else if (IsBackupObj && IsBackupState)
            {
                return true;
            }
            return false;
        }
    }
    /// <summary>
    /// Wider than IsSyncController: it also covers objects without a PhotonView and the backup in
    /// any state, so subscriptions made at init already exist when the backup later takes over.
    /// </summary>
    public bool IsPotentialSyncController
    {
        get
        {
            if (PhotonNetwork.offlineMode || (photonView == null || photonView.isMine))
            {
                return true;
            }
            else if (IsBackupObj)
            {
                return true;
            }
            return false;
        }
    }

    void Start()
    {
        Initialize();
    }

    /// <summary>
    /// SyncTransformRPC also calls this, so the registration guard below must return early for an
    /// object that is already registered.
    /// </summary>
    public void Initialize()
    {
        if (photonView.isMine)
        {
            // An owned skin of someone who is not an actively playing player is removed outside
            // the menu; backup copies are not network objects, so they use plain Destroy.
            if (!ManagerBase<RoleManager>.Instance.IsPlayer(PhotonNetwork.player) || ManagerBase<RoleManager>.Instance.CurPlayerRole != RoleManager.PlayerRole.Playing)
            {
                if (SceneManager.GetActiveScene().name != "Menu")
                {
                    if (gameObject.name.EndsWith(BACKUP_POSTFIX))
                    {
                        Destroy(gameObject);
                    }
                    else
                    {
                        PhotonNetwork.Destroy(gameObject);
                    }
                    return;
                }
            }
        }

        // Prevents double registration from repeated calls, and holds off registering the local
        // player's skin while no ball exists.
        if (instances.Contains(this as ChildClass) || (BallSpawner.Ball == null && photonView.owner != null && photonView.owner.IsLocal))
        {
            return;
        }

        instances.Add(this as ChildClass);
        // A prefab instantiated locally has no PhotonView owner and view ID 0; the Menu check
        // keeps menu previews from counting as backups.
        IsBackupObj = photonView.owner == null && photonView.viewID == 0 && SceneManager.GetActiveScene().name != "Menu";
        // Evaluated before any new backup is created below: the resolved local instance restores
        // state only when a backup copy already exists.
        bool restoreFromBackup = !IsBackupObj && (BackupInstance != null && this == LocalInstance);

        if (!IsBackupObj)
        {
            // A backup is created only when PlayerTTL is positive.
            if (NetworkManager.Instance.PlayerTTL > 0)
            {
                if (SceneManager.GetActiveScene().name != "Menu" && BackupInstance == null    //В меню Бэкап скина не создатся.
                && photonView.isMine && !PhotonNetwork.offlineMode)
                {
                    //Создаем бэкап только когда свойство локальное и не в меню.
                    GameObject go = Resources.Load(gameObject.name.Substring(0, gameObject.name.Length - "(Clone)".Length)) as GameObject;   //Заранее удаляем (Clone) из имени клонированно объекта.

                    // The prefab path is the clone's name minus its suffix, so X(Clone) loads X;
                    // the new copy runs Initialize itself and meets the IsBackupObj rule above.
                    if (go != null)
                    {
                        Instantiate(go, BallSpawner.BallSkin.transform);
                    }
                }
            }
        }
        else
        {
            gameObject.name += BACKUP_POSTFIX; //Без этого префаб бэкапа станет == этому, что крайне нежелательно.
            // The backup stays hidden, with its children disabled, until a reconnect starts.
            SwitchChilds(false);
        }

        // Every registered object subscribes, but the reconnect handlers act only on the backup;
        // OnDestroy unsubscribes all three.
        NetworkManager.ReconnectStartEvent += OnReconnectStart;
        NetworkManager.ReconnectEndEvent += OnReconnectEnd;
        NetworkManager.LeftedRoomEvent += OnLeftedRoom;

        if (SceneManager.GetActiveScene().name != "Menu")    //В сцене меню мы сами определяем родительский объект. Он требуется, чтобы правильно рассчитывать некоторые параметры косметик относительно её масштабирования.
        {
            transform.parent = BallSpawner.BallSkin.transform;
        }

        // Filled before OnInit so that subclasses can already call RPC during their own
        // initialization.
        methods = new Dictionary<string, MethodInfo>();
        foreach (MethodInfo m in typeof(ChildClass).GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            methods.Add(m.Name, m);
        }

        OnInit();

        if (restoreFromBackup)
        {
            OnRestoreFromBackup();
        }

        // An object created while a reconnect is in progress missed the start event, so it enters
        // backup state at once.
        if (NetworkManager.Instance.Operation == NetworkOperation.ID.Reconnect)
        {
            OnReconnectStart();
        }
    }

    void OnDestroy()
    {
        if (instances.Contains(this as ChildClass))
        {
            instances.Remove(this as ChildClass);
        }

        // Also purges entries whose objects Unity has already destroyed, since those compare equal
        // to null.
        instances.RemoveAll(x => x == null);

        NetworkManager.ReconnectStartEvent -= OnReconnectStart;
        NetworkManager.ReconnectEndEvent -= OnReconnectEnd;
        NetworkManager.LeftedRoomEvent -= OnLeftedRoom;

        OnDestroyInherit();
    }

    /// <summary>
    /// Reveals the backup and sets the flag that makes IsSyncController true for it, then lets the
    /// subclass react.
    /// </summary>
    void OnReconnectStart()
    {
        if (IsBackupObj)
        {
            SwitchChilds(true);
            IsBackupState = true;
            OnSwitchBackupState();
        }
    }

    /// <summary>
    /// Runs whether or not the reconnect succeeded, returning the backup to its hidden idle state.
    /// </summary>
    void OnReconnectEnd(bool success)
    {
        if (IsBackupObj)
        {
            SwitchChilds(false);
            IsBackupState = false;
            OnSwitchBackupState();
        }
    }

    /// <summary>
    /// Only an expected room exit outside the menu removes the skin; calling OnDestroy directly
    /// clears the registry and event subscriptions at once instead of at the end of the frame.
    /// </summary>
    void OnLeftedRoom(NetworkManager.LeftRoomType leftRoomType)
    {
        if (leftRoomType == NetworkManager.LeftRoomType.Expected)
        {
            if (SceneManager.GetActiveScene().name != "Menu")
            {
                Destroy(gameObject);
                OnDestroy();
            }
        }
    }

    /// <summary>
    /// Toggles only direct children, leaving this object's own components active so it keeps
    /// receiving events.
    /// </summary>
    void SwitchChilds(bool isEnabled)
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(isEnabled);
        }
    }

    //Многоплатформенный RPC метод (теперь работает и в оффлайн). Ибо если игра оффлайн, а в скрипте сверяемся по PhotonView, то он работать не будет.
    protected void RPC(string methodName, PhotonTargets targets = PhotonTargets.All, params object[] parameters)
    {
        bool viaServer = targets == PhotonTargets.All || targets == PhotonTargets.AllBuffered || targets == PhotonTargets.AllBufferedViaServer || targets == PhotonTargets.AllViaServer || (targets == PhotonTargets.MasterClient ? photonView.owner.IsMasterClient : false);


        // Backups, menu previews and play outside a room invoke the method directly through the
        // reflection table, whatever targets says; a name that is not a declared method of the
        // concrete type throws KeyNotFoundException.
        if (IsBackupObj || SceneManager.GetActiveScene().name == "Menu" || !PhotonNetwork.inRoom)
        {
            methods[methodName].Invoke(this, parameters);
        }
        else if (!IsBackupObj && photonView.isMine)
        {
            // Online, only the owner of a non-backup object sends the RPC; calls made by other
            // clients do nothing.
            photonView.RPC(methodName, targets, parameters);
        }
    }
}


/// <summary>
/// Scrolls the texture faster right after the owner pushes the ball, then fades a dissolve value;
/// the push time travels as the BALL_PUSH_TIME player property, so every client animates from the
/// same network time.
/// </summary>
public class SkinReshot : PunBehaviour, IFreezableSkinPart
{
    SkinReshotCrown myCrown;

    [SerializeField]
    MeshRenderer meshRenderer;
    [SerializeField]
    float offsetXMinSpeed = -1f;
    /// <summary>
    /// Speed at the moment of a push; Update lerps from this value to offsetXMinSpeed over
    /// offsetBaffTime seconds.
    /// </summary>
    [SerializeField]
    float offsetXMaxSpeed = -10f;
    float offsetXCurSpeed;
    [SerializeField]
    double offsetBaffTime = 4;
    /// <summary>
    /// Seconds the dissolve fade takes once the fast-scroll phase has ended.
    /// </summary>
    [SerializeField]
    double dissolveChangeTime = 3;
    double offsetBaffStartTime;
    double dissolveChangeStartTime;

    /// <summary>
    /// Dissolve value read from the material at Start; the fade runs from this value down to zero.
    /// </summary>
    float maxDissolveAmount;
    bool isTextureScrollEnabled = true;
    bool isFreezed;

    void Start()
    {
        myCrown = GetComponentInChildren<SkinReshotCrown>(true);
        if (myCrown == null)
        {
            // Without a crown child, the registered crown of the same owner is used; First throws
            // if none exists.
            myCrown = SkinReshotCrown.instances.Where(x => x.photonView.owner == photonView.owner).First();
        }

        if (myCrown.IsPotentialSyncController)
        {
            BallMovement.PushEvent += OnBallPush;

            // Clears any stale push time so a fast phase from an earlier push is not replayed.
            NetworkManager.Instance.SetCustomProperty(PhotonNetwork.player, "BALL_PUSH_TIME", null);
        }

        myCrown.gameObject.SetActive(true);

        offsetXCurSpeed = offsetXMinSpeed;  //Всегда начинаем меню с минимальной скоростью.
        // Both start times are placed in the past so both phases are already over; with
        // offsetBaffTime 4 and dissolveChangeTime 3, the push lies 7 seconds back.
        offsetBaffStartTime = NetworkTimer.Instance.GetTime() - offsetBaffTime - dissolveChangeTime;  //Всегда начинаем меню, как будто не было ударов.
        dissolveChangeStartTime = NetworkTimer.Instance.GetTime() - offsetBaffTime;  //Всегда начинаем меню, как будто не было ударов.
        maxDissolveAmount = meshRenderer.material.GetFloat("_DissolveAmount");

        if (SceneManager.GetActiveScene().name != "Menu")
        {
            // Outside the menu the dissolve starts at zero.
            meshRenderer.material.SetFloat("_DissolveAmount", 0);
        }
    }

    void OnDestroy()
    {
        BallMovement.PushEvent -= OnBallPush;

        // The crown is destroyed together with this component; a networked crown, one with a
        // nonzero view ID, goes through PhotonNetwork.Destroy.
        if (myCrown != null)
        {
            if (myCrown.photonView.viewID != 0)
            {
                PhotonNetwork.Destroy(myCrown.gameObject);
            }
            else
            {
                Destroy(myCrown.gameObject);
            }
        }
    }

    void OnBallPush(BallMovement ballMovement)
    {
        // Publishes network time so remote copies of this skin start their fast phase at the same
        // instant.
        NetworkManager.Instance.SetCustomProperty(PhotonNetwork.player, "BALL_PUSH_TIME", NetworkTimer.Instance.GetTime());
    }

    void Update()
    {
        if (isFreezed)  //Косметика заморожена.
        {
            return;
        }

        // Objects without a Photon owner, such as backups or menu previews, read the local
        // player's properties instead.
        PhotonPlayer owner = photonView.owner;
        if (owner == null)
        {
            owner = PhotonNetwork.player;
        }

        if (owner.CustomProperties.ContainsKey("BALL_PUSH_TIME"))
        {
            offsetBaffStartTime = (double)owner.CustomProperties["BALL_PUSH_TIME"];
            // The dissolve phase begins exactly where the speed phase ends.
            dissolveChangeStartTime = offsetBaffStartTime + offsetBaffTime;
        }

        // A push 1 second ago with offsetBaffTime 4 gives a factor of 0.25, so the speed lerps
        // from -10 a quarter of the way toward -1, giving -7.75.
        double diff = NetworkTimer.Instance.GetTime() - offsetBaffStartTime;
        if (diff > offsetBaffTime)
        {
            diff = offsetBaffTime;
        }

        float factorOfTime = Convert.ToSingle(diff / offsetBaffTime);
        offsetXCurSpeed = Mathf.Lerp(offsetXMaxSpeed, offsetXMinSpeed, factorOfTime);

        if (SceneManager.GetActiveScene().name != "Menu")
        {
            double dissolveDiff = NetworkTimer.Instance.GetTime() - dissolveChangeStartTime;
            if (dissolveDiff > dissolveChangeTime)
            {
                dissolveDiff = dissolveChangeTime;
            }

            factorOfTime = Convert.ToSingle(dissolveDiff / dissolveChangeTime);
            // While the speed phase is still running, dissolveDiff is negative, and Mathf.Lerp
            // clamps it to maxDissolveAmount.
            float dissolveAmount = Mathf.Lerp(maxDissolveAmount, 0, factorOfTime);
            meshRenderer.material.SetFloat("_DissolveAmount", dissolveAmount);
        }

        if (isTextureScrollEnabled)
        {
            // The offset accumulates every frame, so the speed is in texture units per second.
            meshRenderer.material.mainTextureOffset += new Vector2(offsetXCurSpeed * Time.deltaTime, 0);
        }
    }

    public void SwitchTextureScrollState(bool enabled)
    {
        isTextureScrollEnabled = enabled;
    }

    void IFreezableSkinPart.SwitchFreezeState(bool isFreezed)
    {
        this.isFreezed = isFreezed;
    }
}


/// <summary>
/// Freezing disables the child animator, which is found lazily on first use.
/// </summary>
public class SkinHydra : MonoBehaviour, IFreezableSkinPart
{
    Animator animator;

    void IFreezableSkinPart.SwitchFreezeState(bool isFreezed)
    {
        if (animator == null)
        {
            animator = GetComponentInChildren<Animator>();
        }

        animator.enabled = !isFreezed;
    }
}


/// <summary>
/// Follows the owner's ball skin model, bobs along a curve, and shows or hides through the
/// SKIN_RESHOT_CROWN_VISIBILITY property; the controlling client moves it and pushes its pose to
/// other clients through SyncTransformRPC.
/// </summary>
[RequireComponent(typeof(PhotonTransformView))]
public class SkinReshotCrown : SkinBase<SkinReshotCrown>, IFreezableSkinPart
{
    /// <summary>
    /// Raised at the end of every OnInit.
    /// </summary>
    public static event Action SpawnEvent;

    PhotonTransformView photonTransformView;

    [HideInInspector]
    public MeshRenderer MeshRenderer { get; private set; }

    [SerializeField]
    float maxFloatingHeight = 0.3f;
    [SerializeField]
    float floatingCycleTime = 5;
    [SerializeField]
    AnimationCurve floatingCurve;

    [SerializeField]
    float switchScaleTime = 0.5f;

    BallSkinTransform ballSkinTransform;
    /// <summary>
    /// Last bob offset applied to the mesh; it is subtracted before the next one so offsets never
    /// accumulate.
    /// </summary>
    Vector3 floatingOffset;
    /// <summary>
    /// Full crown scale recorded in OnModelSpawn; SwitchingScale animates between this value and
    /// zero.
    /// </summary>
    float startScale;
    Coroutine switchScaleCor;
    /// <summary>
    /// Player whose properties control visibility: the view owner, or the local player when the
    /// view has none.
    /// </summary>
    PhotonPlayer owner;
    bool isFreezed;

    protected override void OnInit()
    {
        MeshRenderer = GetComponentInChildren<MeshRenderer>(true);
        photonTransformView = GetComponent<PhotonTransformView>();
        photonTransformView.ClearOldPositions();


        MeshRenderer.gameObject.layer = LayerMask.NameToLayer("Aim");   //Прячем корону от отражений.

        if (photonView.owner != null)
        {
            owner = photonView.owner;
        }
        else
        {
            owner = PhotonNetwork.player;
        }

        NetworkManager.playerPropsUpdateEvent += OnPlayerPropsUpdate;

        BallSpawner.SpawnBallEvent += OnSpawnBall;

        if (BallSpawner.Ball != null)
        {
            OnSpawnBall(BallSpawner.Ball);
        }

        BallSkinTransform.SpawnEvent += OnModelSpawn;
        OnModelSpawn();

        if (IsPotentialSyncController)  //Этот код управления кроной будет активен на PotentialMaster и выш,е.
        {
            BallSkinTransform.SkinTeleportEvent += OnBallTeleport;

            NetworkManager.playerConnectEvent += OnPlayerConnect;

            BallHoleBeh.SetControlPointEvent += OnSetControlPoint;
            BallHoleBeh.UsingControlPointEvent += OnUsingControlPoint;
        }

        if (SpawnEvent != null)
        {
            SpawnEvent();
        }
    }

    protected override void OnDestroyInherit()
    {
        BallSkinTransform.SkinTeleportEvent -= OnBallTeleport;

        BallSpawner.SpawnBallEvent -= OnSpawnBall;

        BallSkinTransform.SpawnEvent -= OnModelSpawn;

        NetworkManager.playerConnectEvent -= OnPlayerConnect;

        NetworkManager.playerPropsUpdateEvent -= OnPlayerPropsUpdate;

        BallHoleBeh.SetControlPointEvent -= OnSetControlPoint;
        BallHoleBeh.UsingControlPointEvent -= OnUsingControlPoint;
    }

    void OnPlayerPropsUpdate(PhotonPlayer player, ExitGames.Client.Photon.Hashtable properties)
    {
        // Visibility follows whether the key is present, not its value: SetVesebilityCrown stores
        // true to show the crown and null to remove the property and hide it.
        if (player == owner)
        {
            if (properties.ContainsKey("SKIN_RESHOT_CROWN_VISIBILITY"))
            {
                if (owner.CustomProperties.ContainsKey("SKIN_RESHOT_CROWN_VISIBILITY"))
                {
                    MeshRenderer.enabled = true;
                }
                else
                {
                    MeshRenderer.enabled = false;
                }
            }
        }
    }

    void OnUsingControlPoint()
    {
        // Only the current controller writes the property, so a single client decides visibility
        // for everyone.
        if (IsSyncController)
        {
            SetVesebilityCrown(true);
        }
    }

    void OnSetControlPoint(GolfHole golfHole)
    {
        if (IsSyncController)
        {
            SetVesebilityCrown(false);
        }
    }

    protected override void OnSwitchBackupState()
    {
    }

    protected override void OnRestoreFromBackup()
    {
    }

    void OnSpawnBall(GameObject ballGO)
    {
        // Hides the aim's renderers and moves the crown onto the aim before its pose is synced.
        if (BallSpawner.BallAim != null && IsSyncController)
        {
            foreach (Renderer rend in BallSpawner.BallAim.GetComponentsInChildren<Renderer>())
            {
                rend.enabled = false;
            }
            transform.position = BallSpawner.BallAim.transform.position;
        }

        SyncTransform();
    }

    void OnBallTeleport()
    {
        if (ballSkinTransform != null)
        {
            transform.position = ballSkinTransform.transform.position;
        }

        SyncTransform();
    }

    void OnModelSpawn()
    {
        // Pairs with the ball skin model by Photon owner; two objects without owners also match,
        // since both owners are null.
        ballSkinTransform = SkinBase<BallSkinTransform>.instances.Find(x => x.photonView.owner == photonView.owner);

        if (ballSkinTransform != null)
        {
            transform.rotation = Quaternion.identity;   //Бывает такое, что родитель краун при ResetBall переходит немножко в сторону. Следовательно и краун.
            if (transform.parent != BallSpawner.BallSkin.transform) //Важно такое условие, чтобы мочь транслировать краун локально. Иначе он глючит при трансляции в игре бота.
            {
                transform.parent = BallSpawner.BallSkin.transform;
            }

            transform.localScale = ballSkinTransform.transform.localScale;
            if (SceneManager.GetActiveScene().name.ToLower().Contains("menu"))
            {
                // In scenes whose names contain "menu", the model's parent scale is multiplied in,
                // so a model at scale 1 under a parent at scale 2 gives a crown scale of 2.
                float parentScale = ballSkinTransform.transform.parent.localScale.x;
                transform.localScale = new Vector3(transform.localScale.x * parentScale, transform.localScale.y * parentScale, transform.localScale.z * parentScale);
            }
            startScale = transform.localScale.x;
        }
    }

    void OnPlayerConnect(PhotonPlayer newPlayer)
    {
        SyncTransform();
    }

    void SyncTransform()
    {
        if (photonView.owner != null)   //В чемпионате краун по неизвестным причинам становится клиентским, хотя должен быть серверным.
        {
            // Sent only to others; offline, in the menu or on the backup, RPC instead invokes the
            // method locally.
            RPC("SyncTransformRPC", PhotonTargets.Others, transform.position, transform.rotation);
        }
    }

    [PunRPC]
    void SyncTransformRPC(Vector3 position, Quaternion rotation)
    {
        // Registers the object if it is not yet registered, then jumps to the sent pose; clearing
        // stored positions stops PhotonTransformView from interpolating from the old spot.
        Initialize();
        transform.position = position;
        transform.rotation = rotation;
        photonTransformView.ClearOldPositions();
    }

    void LateUpdate()
    {
        if (IsSyncController || SceneManager.GetActiveScene().name == "Menu")    //Позиционирование короны выолняет мастер. В меню никто не мастер, но код всё равно выполняется.
        {
            if (ballSkinTransform != null)
            {
                if (BallSpawner.BallAim != null)
                {
                    transform.rotation = BallSpawner.BallAim.transform.rotation;
                }
                transform.position = ballSkinTransform.transform.position;
            }
        }

        //Позиция.----
        if (!isFreezed) //Косметика заморожена.
        {
            // Removes last frame's bob before adding the new one.
            MeshRenderer.transform.localPosition -= floatingOffset;

            // At Time.time 12 with a 5 second cycle, t is 0.4.
            float t = Time.time % floatingCycleTime / floatingCycleTime; //[0; 1]
            float heightFactor = floatingCurve.Evaluate(t) * maxFloatingHeight;     //Ведь при t>0.5 высота пойдет вниз.
            floatingOffset = Vector3.up * heightFactor;

            MeshRenderer.transform.localPosition += Vector3.up * heightFactor;
        }
        //--------
    }

    public void SwitchCrownScale(SwitchScaleMode switchScaleMode)
    {
        if (switchScaleCor != null)
        {
            StopCoroutine(switchScaleCor);
        }

        // Stops any running transition, and the new one resumes from the current scale.
        switchScaleCor = StartCoroutine(SwitchingScale(switchScaleMode, switchScaleTime));
    }

    IEnumerator SwitchingScale(SwitchScaleMode switchScaleMode, float time)
    {
        float curScale = transform.localScale.x;
        float startScale;
        float endScale;

        if (switchScaleMode == SwitchScaleMode.ToZero)
        {
            startScale = this.startScale;
            endScale = 0;
        }
        else
        {
            startScale = 0;
            endScale = this.startScale;
        }

        // Resumes from the current scale: shrinking from a startScale of 2 while at 1 gives a
        // factor of 0.5, so with 0.5 seconds the loop starts at 0.25 seconds.
        float factorScale = (curScale - startScale) / (endScale - startScale);
        float curTime = Mathf.Lerp(0, time, factorScale);
        // curTime is clamped to time below, so it reaches time exactly and the loop ends.
        while (curTime != time)
        {
            factorScale = curTime / time;
            curScale = Mathf.Lerp(startScale, endScale, factorScale);
            transform.localScale = Vector3.one * curScale;
            yield return null;
            curTime += Time.deltaTime;
            curTime = Mathf.Clamp(curTime, 0, time);
        }

        transform.localScale = Vector3.one * endScale;
        // The renderer is hidden after shrinking to zero and enabled after growing back.
        MeshRenderer.enabled = switchScaleMode == SwitchScaleMode.ToZero ? false : true;
    }

    void SetVesebilityCrown(bool visibility)
    {
        if (visibility)
        {
            NetworkManager.Instance.SetCustomProperty(owner, "SKIN_RESHOT_CROWN_VISIBILITY", true);
        }
        else
        {
            NetworkManager.Instance.SetCustomProperty(owner, "SKIN_RESHOT_CROWN_VISIBILITY", null);
        }
    }

    void IFreezableSkinPart.SwitchFreezeState(bool isFreezed)
    {
        this.isFreezed = isFreezed;
    }

    public enum SwitchScaleMode
    {
        ToZero, ToStartScale
    }
}


/// <summary>
/// In the Menu scene, lowers the object once at Start by startOffsetByY.
/// </summary>
public class SkinScout : MonoBehaviour
{
    [SerializeField]
    [Header("Управление положением в Сцене Меню.")]
    float startOffsetByY = 1.5f;

    bool isMenuScene;

    void Start()
    {
        isMenuScene = SceneManager.GetActiveScene().name == "Menu";

        if (isMenuScene)
        {
            ChangeMenuDronePosition();
        }
    }

    void ChangeMenuDronePosition()
    {
        transform.position = new Vector3(transform.position.x, transform.position.y - startOffsetByY, transform.position.z);
    }
}


/// <summary>
/// Freezing disables the child animator found at Start; nothing happens if none was found.
/// </summary>
public class SkinWatchmaker : MonoBehaviour, IFreezableSkinPart
{
    [SerializeField]
    GameObject innerBallBone;

    Animator animator;

    void Start()
    {
        animator = GetComponentInChildren<Animator>();
    }

    void IFreezableSkinPart.SwitchFreezeState(bool isFreezed)
    {
        if (animator != null)
        {
            animator.enabled = !isFreezed;
        }
    }
}
