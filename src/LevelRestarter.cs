/*
 * Tracks the player's shot budget on a golf level and returns the ball and scene objects to the
 * current control point when the budget runs out. Each push raises curHits, and reaching
 * HitsToRestart sets isNeedResetToCP. When the ball then stops, the handler either resets
 * everything to the control point or, if a reset position is enabled and an ad is loaded, moves
 * only the ball back and offers an ad for extra hits. Saving a control point raises the budget
 * from that hole's hitsFromHole. ResetAllToCP brings curHits back to its value at the last control
 * point and restarts each IRestartable the local client owns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Telranex;
using Photon;

public class LevelRestarter : MonoBehaviour
{
    public bool IsInited { get; private set; }

    /// <summary>
    /// The first access finds the scene's instance and initializes it; the IsInited guard turns the
    /// later Start call into a no-op.
    /// </summary>
    private static LevelRestarter instance;
    public static LevelRestarter Instance
    {
        get
        {
            if (instance == null)
            {
                LevelRestarter restarter = FindObjectOfType<LevelRestarter>();
                if (restarter != null)
                {
                    instance = restarter;
                    instance.Init();
                }
            }
            return instance;
        }
    }

    public delegate void DecreaseHitsHandler(bool isLastHit);
    public static event DecreaseHitsHandler DecreaseHitsEvent;
    public static event System.Action UpdateHitsCountEvent;
    public static event System.Action<int> AddHoleHitsEvent;
    public static event System.Action ResetGameToCPEvent;
    public delegate void RestartLevelHandler();
    public static event RestartLevelHandler restartLevelEvent;
    public static event System.Action lastHitDoneEvent;


    [SerializeField]
    private SceneNamesContainer levelInfoContainer;

    public int curHits;
    private LvlHitsCount curLvlHits;
    private int controlPointCurHits;

    private Scene curScene;

    private bool isBallHittedByPlayer = false;
    private bool isNeedResetToCP = false; //hook for hiding ball when shoot after last and ball moving
    private int cpId;
    private int countUseCP;

    public LvlHitsCount CurLvlHits
    {
        get { return curLvlHits; }
    }
    /// <summary>
    /// With HitsToRestart 5 and curHits 3, this gives 2.
    /// </summary>
    public int HitsLeft => CurLvlHits.HitsToRestart - curHits;
    public int CurentCPId
    {
        get { return cpId; }
    }

    private BallMovement ballMovement;
    private BallReseter ballReseter;

    void Start()
    {
        Init();
    }

    void Init()
    {
        if (IsInited)
            return;

        IsInited = true;

        curScene = SceneManager.GetActiveScene();

        InitLevelHits();

        if (UpdateHitsCountEvent != null)
            UpdateHitsCountEvent();

        if (BallSpawner.Ball != null)
            OnSpawnBall(BallSpawner.Ball);
        else
            BallSpawner.SpawnBallEvent += OnSpawnBall;

        BallMovement.PushEvent += OnBallHit;
        BallMovement.ChangeMoveStateEvent += OnBallChangeMoveState;
        BallHoleBeh.UsingControlPointEvent += OnBallUseCP;
        GolfHole.changeSaveStateEvent += OnChangeCPSaveState;
        lastHitDoneEvent += OnLastHitDone;
    }

    void OnDestroy()
    {
        BallSpawner.SpawnBallEvent -= OnSpawnBall;
        BallMovement.PushEvent -= OnBallHit;
        BallMovement.ChangeMoveStateEvent -= OnBallChangeMoveState;
        BallHoleBeh.UsingControlPointEvent -= OnBallUseCP;
        GolfHole.changeSaveStateEvent -= OnChangeCPSaveState;
        lastHitDoneEvent -= OnLastHitDone;
    }


    public bool HaveEndlessHits()
    {
        // Hits are endless with the debug flag, in any mode with an arena bit set, or once all
        // levels are passed.
        return DebugManager.Instance.CurParams.endlessHits ||
               (MatchSetupManager.Instance.Mode & MatchSetupManager.GameMode.ArenaMask) != 0 ||
               GameProgressManager.Instance.IsAllLevelsPassed;
    }

    void InitLevelHits()
    {
        Database.LevelData levelData = Database.GetLevelData(SceneManager.GetActiveScene().name);

        curLvlHits = new LvlHitsCount();

        curLvlHits.sceneName = levelData.sceneName;
        curLvlHits.hitsFromHole = levelData.hitsFromHole;

        // Endless hits use int.MaxValue, a budget that is never reached. Otherwise the budget
        // stays 0 until AddHitsFromCP raises it, for example when Restart passes the start hole.
        if (HaveEndlessHits())
            curLvlHits.HitsToRestart = int.MaxValue;
        else
            curLvlHits.HitsToRestart = 0;
        curHits = 0;
        controlPointCurHits = 0;
        cpId = 0;
        countUseCP = 0;
    }

    void OnSpawnBall(GameObject ballGO)
    {
        ballMovement = ballGO.GetComponent<BallMovement>();
        ballReseter = ballGO.GetComponent<BallReseter>();
    }

    void OnBallHit(BallMovement _ballMovement)
    {
        isBallHittedByPlayer = true;
        IncBallHits();
    }

    void OnBallChangeMoveState(BallMovement.MovementState movementState)
    {
        if (ballMovement == null)
            return;

        if (movementState == BallMovement.MovementState.Stopped)
        {
            if (isBallHittedByPlayer)
            {
                isBallHittedByPlayer = false;
            }
            // Reached on the first stop after the budget was used up.
            if (isNeedResetToCP)
            {
                //Последний удар произошел и мяч сдвинулся
                //Если поупил премиум пакет  - не накидываем шары
                if (IAPManager.Instance.PurchasedPremium != PremiumType.None)
                {
                    ResetAllToCP();
                }
                else
                {
                    bool haveBallResetPos =
                         ballReseter.resetPositions.Any((x) => x.IsEnabled);
                    // Moving only the ball back needs both an enabled reset position and a loaded
                    // ad; otherwise the whole scene resets to the control point.
                    bool isAdReady = AdCreator.Instance.IsAdLoaded();

                    if (haveBallResetPos && isAdReady)
                    {
                        isNeedResetToCP = false;

                        // Falls back to the control point or start position when no reset position
                        // can be used.
                        if (!ballReseter.ResetToPos())
                            ballReseter.ResetToCPOrStartPos();

                        lastHitDoneEvent?.Invoke();
                    }
                    else
                    {
                        ResetAllToCP();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Out of shots with an ad ready: a watched ad adds shots, one not watched sends the ball back to
    /// the control point.
    /// </summary>
    void OnLastHitDone()
    {
        AdCreator.Instance.ShowAd(success =>
        {
            if (success)
                AddHitsFromAd();
            else
                ResetAllToCP();
        });
    }

    void IncBallHits()
    {
        curHits += 1;
        // With HitsToRestart 3, the third push sets the flag and reports true because HitsLeft is
        // then 0.
        if (curHits >= CurLvlHits.HitsToRestart)
        {
            isNeedResetToCP = true;
        }

        if (DecreaseHitsEvent != null)
            DecreaseHitsEvent(HitsLeft == 0);
        if (UpdateHitsCountEvent != null)
            UpdateHitsCountEvent();
    }

    void OnBallUseCP()
    {
        // Using a control point while out of hits resets everything at once.
        if (isNeedResetToCP)
        {
            ResetAllToCP();
        }
    }

    void OnSetControlPoint(GolfHole golfHole)
    {
        AddHitsFromCP(golfHole);
    }

    void AddHitsFromCP(GolfHole golfHole)
    {
        // cpId and countUseCP change even for the finish hole and when no hits end up being added.
        cpId = golfHole.HoleId;
        countUseCP = 0;
        if (golfHole.IsFinishHole)
            return;

        // The budget is only ever raised here. For example, with hitsFromHole 4, no premium and
        // HitsLeft 2, the event reports 2 and HitsToRestart becomes curHits plus 4.
        if (HitsLeft >= GetHits(CurLvlHits.hitsFromHole[golfHole.HoleId]))
            return;

        var hitsAdd = GetHits(CurLvlHits.hitsFromHole[golfHole.HoleId]);

        if (AddHoleHitsEvent != null)
            AddHoleHitsEvent(hitsAdd - HitsLeft);

        //Кол-во ударов которое при них будет
        CurLvlHits.HitsToRestart = curHits + hitsAdd;

        // A larger budget cancels a reset that was waiting for the ball to stop.
        if (isNeedResetToCP && curHits < CurLvlHits.HitsToRestart)
        {
            isNeedResetToCP = false;
        }

        // The hit count that ResetAllToCP rolls back to.
        controlPointCurHits = curHits;

        if (UpdateHitsCountEvent != null)
            UpdateHitsCountEvent();
    }

    void OnChangeCPSaveState(GolfHole golfHole)
    {
        if (golfHole.IsCPSaved)
        {
            AddHitsFromCP(golfHole);
        }
    }

    public void Restart()
    {
        // Order matters. Hits are cleared and the start hole becomes the control point before
        // ResetAllToCP(true) adds the start hole's hits and restarts objects. The finish hole is
        // restarted last, after the restart event.
        InitLevelHits();

        BallHoleBeh bBeh = BallSpawner.Ball.GetComponent<BallHoleBeh>();

        GolfHole sHole = GolfHole.Instances.Find((x) => x.IsStartHole);
        sHole.IsCPSaved = false;
        bBeh.SetControlPoint(sHole);

        //При перезапуске мяч перемещается в контрольную точку. Поэтому для стартового отверстия ресет не нужен 
        GolfHole.Instances.ForEach(golfHole =>
        {
            if (!golfHole.IsStartHole && !golfHole.IsFinishHole)
                golfHole.RestartHole();
        });

        PlayerStatsManager.Instance.ClearLocalPlayerHitsData();
        PlayerStatsManager.PlayerStats plStats = PlayerStatsManager.Instance.playersStats.Find((x) => x.player == PhotonNetwork.player);
        if (plStats != null)
            plStats.currentSkillList.Clear();
        //Для процессинга логикой рестартов других обьектов
        ResetAllToCP(true);
        restartLevelEvent?.Invoke();

        GolfHole.FinishHole.RestartHole();
    }

    /// <summary>
    /// Outside a full restart, each reset to the same control point without premium grants one more
    /// hit, up to the multiplier cap. With hitsFromHole 4 and multiplier 1.5, the cap is 6: the
    /// first reset gives 5, and the second and later resets give 6.
    /// </summary>
    public void ResetAllToCP(bool isLevelRestarted = false)
    {
        if (isLevelRestarted)
        {
            //Вызов при рестарте всего левела
            //Устанавливаем max hits с учетом hitsFromHole, для текущего отверстия
            AddHitsFromCP(GolfHole.Instances.Find((x) => x.IsStartHole));
        }
        else
        {
            //Если куплен премиум шарик не накидываем хиты
            if (IAPManager.Instance.PurchasedPremium != PremiumType.None)
            {
                curHits = controlPointCurHits;
                CurLvlHits.HitsToRestart = curHits + GetHits(CurLvlHits.hitsFromHole[cpId]);
            }
            else
            {
                countUseCP++;
                curHits = controlPointCurHits;
                if (CurLvlHits.hitsFromHole[cpId] + countUseCP < Convert.ToInt32(CurLvlHits.hitsFromHole[cpId] * IAPManager.Instance.HoleShootsMulty))
                {
                    CurLvlHits.HitsToRestart = curHits + CurLvlHits.hitsFromHole[cpId] + countUseCP;
                }
                else
                {
                    CurLvlHits.HitsToRestart = curHits + Convert.ToInt32((CurLvlHits.hitsFromHole[cpId] * IAPManager.Instance.HoleShootsMulty));
                }

            }
            
        }

        // Cleared before objects restart, so a stop event raised during their restart cannot
        // trigger another reset.
        isNeedResetToCP = false;

        List<GameObject> sceneChilds = new List<GameObject>(curScene.GetRootGameObjects());
        
        foreach (GameObject child in sceneChilds)
        {
            foreach (IRestartable restartable in child.GetComponentsInChildren<IRestartable>(true))
            {
                PunBehaviour onlineObject = restartable as PunBehaviour;
                // Networked objects are restarted only when unowned or owned locally; the others
                // are left to their owner's client.
                if (onlineObject == null || (onlineObject != null && (onlineObject.photonView.owner == null || onlineObject.photonView.owner.IsLocal)))
                    restartable.Restart();
            }
        }

        if (UpdateHitsCountEvent != null)
            UpdateHitsCountEvent();
        if (ResetGameToCPEvent != null)
            ResetGameToCPEvent();
    }

    public int GetRemainingHits()
    {
        return CurLvlHits.HitsToRestart - curHits;
    }
    public void ResetMadeHits()
    {
        curHits = 0;
        UpdateHitsCountEvent?.Invoke();
    }

    /// <summary>
    /// Convert.ToInt32 rounds to the nearest integer, with ties to even, so 3 hits times 1.5 gives
    /// 4.
    /// </summary>
    int GetHits(int hits)
    {
        if (IAPManager.Instance.PurchasedPremium == PremiumType.None)
        {
            return hits;
        }
        else
        {
            return Convert.ToInt32(hits * IAPManager.Instance.HoleShootsMulty);
        }
    }

    public void AddHitsFromAd()
    {
        // Integer division grants half the hole's hits, rounded down (5 gives 2), counted from the
        // current hits.
        int hitsToAdd = (curLvlHits.hitsFromHole[cpId] / 2);
        //Кол-во ударов которое при них будет
        CurLvlHits.HitsToRestart = curHits + hitsToAdd;

        if (UpdateHitsCountEvent != null)
            UpdateHitsCountEvent();
    }
}
