/*
 * Shows one player's nickname as a label over that player's ball. Setup binds the player and
 * premium type, calling Init first so that it works even before Start has run. Each FixedUpdate
 * looks up the player's BallSkinTransform among the skin instances, a lookup that also reruns on
 * every spawn event. The label is hidden when no ball is found or the player has finished.
 * Otherwise it is faded by its horizontal angle from the camera's view, and scaled and lifted by
 * distance.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PlayerNicknamePanel : MonoBehaviour
{
    /// <summary>
    /// Distances between minDist and maxDist map onto the scale and height-offset ranges; outside
    /// it, Mathf.Lerp clamps to the end values.
    /// </summary>
    [SerializeField] private float minDist = 5;
    [SerializeField] private float maxDist = 30;
    [SerializeField] private float minDistScale = 1;
    [SerializeField] private float maxDistScale = 0.1f;
    [SerializeField] private float minDistOffset = 3;
    [SerializeField] private float maxDistOffset = 0.5f;
    /// <summary>
    /// Horizontal angles from the camera's forward direction: below 80 degrees the label is fully
    /// visible, above 100 it is fully transparent.
    /// </summary>
    [SerializeField] private float minTranspAngle = 80;
    [SerializeField] private float maxTranspAngle = 100;

    public PhotonPlayer Player { get; private set; }
    public PremiumType PremiumType { get; private set; }

    private List<CanvasRenderer> canvasRenderers;
    private GameObject graphicGO;
    private Text textUI;
    private BallSkinTransform mySkinTransform;
    private bool isInited;

    private void Start()
    {
        Init();
    }

    private void Init()
    {
        // Init can be reached from both Start and Setup, and the flag keeps the spawn event from
        // being subscribed twice.
        if (isInited) return;

        BallSkinTransform.SpawnEvent += OnModelSpawn;
        canvasRenderers = new List<CanvasRenderer>(GetComponentsInChildren<CanvasRenderer>());
        // The first child holds the visible graphics and stays hidden until a ball is found.
        graphicGO = transform.GetChild(0).gameObject;
        graphicGO.SetActive(false);
        textUI = GetComponentInChildren<Text>(true);

        isInited = true;
    }

    private void OnDestroy()
    {
        BallSkinTransform.SpawnEvent -= OnModelSpawn;
    }

    public void Setup(PhotonPlayer player, PremiumType premiumType)
    {
        Init();

        Player = player;
        PremiumType = premiumType;
        textUI.text = Player.NickName;
    }

    private void OnModelSpawn()
    {
        mySkinTransform = SkinBase<BallSkinTransform>.instances.Find(x => x.photonView.owner == Player);
    }

    private void FixedUpdate()
    {
        // Nothing is shown or moved in the menu scene.
        if (SceneManager.GetActiveScene().name == "Menu") return;

        if (Player != null) {
            if (SceneManager.GetActiveScene().name != "Menu") {
                if (mySkinTransform == null)
                {
                    mySkinTransform = SkinBase<BallSkinTransform>.instances.Find(x => x.photonView.owner == Player);
                }

                if (mySkinTransform == null || ManagerBase<PlayerStatsManager>.Instance.IsPlayerFinished(Player)) {
                    if (graphicGO.activeSelf) {
                        graphicGO.SetActive(false);
                    }
                } else {
                    if (!graphicGO.activeSelf)
                    {
                        graphicGO.SetActive(true);
                    }
                }
            }
        }

        // The nickname is re-read every tick so that renames show up.
        if (textUI.text != Player.NickName)
        {
            textUI.text = Player.NickName;
        }

        if (DirCamera.Instance != null && DirCamController.Instance != null &&
            Camera.main != null && mySkinTransform != null)
        {
            Vector3 camToFinishVecH = Vector3.ProjectOnPlane(Camera.main.transform.forward, Vector3.up);
            Vector3 camToBallVecH = Vector3.ProjectOnPlane(mySkinTransform.transform.position - Camera.main.transform.position, Vector3.up);
            float angDevH = Vector3.Angle(camToFinishVecH, camToBallVecH);

            float xMin = minTranspAngle;
            float xMax = maxTranspAngle;
            float yMin = 0;
            float yMax = 1;
            // Maps the angle linearly onto alpha from 1 to 0. With the defaults, 90 degrees gives
            // (90 - 80) / 20 = 0.5, so alpha is 0.5.
            float alpha = (yMax - yMin) * (1 - Mathf.Clamp((angDevH - xMin) / (xMax - xMin), 0, 1)) + yMin;

            canvasRenderers.ForEach((x) => { x.SetAlpha(alpha); });

            float dist = Vector3.Distance(Camera.main.transform.position, mySkinTransform.transform.position);
            // distDeg is 0 at minDist and 1 at maxDist. At 17.5 with the defaults it is 0.5, which
            // gives scale 0.55 and offset 1.75.
            float distDeg = (dist - minDist) / (maxDist - minDist);
            float distScale = Mathf.Lerp(minDistScale, maxDistScale, distDeg);
            transform.localScale = Vector3.one * distScale;
            float distOffset = Mathf.Lerp(minDistOffset, maxDistOffset, distDeg);
            // Places the panel at the screen-pixel point of a spot above the ball.
            transform.position = Camera.main.WorldToScreenPoint(mySkinTransform.transform.position + Vector3.up * distOffset);
        }
    }
}
