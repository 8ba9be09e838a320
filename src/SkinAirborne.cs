/*
 * Grows and shrinks a thorns object on the skin depending on whether obstacles touch a detector
 * trigger; in the Menu scene it plays a looping lift-and-spin display instead. Trigger-stay
 * callbacks count matching obstacles during the physics step. FixedUpdate reads that count, starts
 * a scale coroutine when the wanted state differs from the current one, and resets the count.
 * Freezing pauses both the decision and the scaling.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(BallSkinTransform))]
public class SkinAirborne : MonoBehaviour, IFreezableSkinPart
{
    [SerializeField] private float disabledThornsScale = 0.6f;
    [SerializeField] private float disableTime = 0.5f;
    [SerializeField] private float enableTime = 0.5f;
    [SerializeField] private SphereCollider obstacleDetector; // Сфера обнаружения препятствий
    [SerializeField] private TriggerEvents obstacleTriggerEvents;
    [SerializeField] private GameObject thornsScaleGO;
    [SerializeField] private LayerMask obstacleMask;

    [SerializeField]
    private float startOffsetByY = 1.5f;
    [SerializeField]
    private float rotationSpeedAndDirection = -0.3f;
    [SerializeField]
    [Header("Управление Анимацией в Сцене Меню.")]
    private AnimationCurve animationCurve;
    /// <summary>
    /// Obstacles seen during the current physics step, reset after every FixedUpdate.
    /// </summary>
    private int obstaclesCount = 0;
    private Coroutine switchThornsCor;
        
    private bool isUpped = false;
    private bool isMenuScene;
    private Coroutine menuAnimateCorutine;
    private bool isFreezed;

    public bool IsThornsEnabled { get; private set; }

    private void Start()
    {
        thornsScaleGO.transform.localScale = Vector3.one * disabledThornsScale;
        obstacleTriggerEvents.TriggerStayEvent += OnObstacleTriggerStay;
        isMenuScene = SceneManager.GetActiveScene().name == "Menu";
        if (isMenuScene)
        {
            MenuSceneAnimation();
        }
    }

    private void OnDestroy()
    {
        if (obstacleTriggerEvents != null)
        {
            obstacleTriggerEvents.TriggerStayEvent -= OnObstacleTriggerStay;

        }

        if (menuAnimateCorutine != null)
        {
            StopCoroutine(menuAnimateCorutine);
        }
    }

    private void OnObstacleTriggerStay(Collider other)
    {
        // Layer bit test: an object on layer 8 gives 1<<8 = 256, and that bit must be set in the
        // mask for the object to count.
        if ((1 << other.gameObject.layer & obstacleMask.value) == 0)
            return;
        obstaclesCount++;
    }

    private void FixedUpdate()
    {
        if (!isMenuScene && !isFreezed)
        {
            // IsThornsEnabled flips as soon as the coroutine starts, so the same transition is not
            // restarted on every step.
            if (IsThornsEnabled && obstaclesCount > 0)
            {
                if (switchThornsCor != null)
                    StopCoroutine(switchThornsCor);
                switchThornsCor = StartCoroutine(SwitchingThorns(false));
            }
            else
            {
                if (!IsThornsEnabled && obstaclesCount == 0)
                {
                    if (switchThornsCor != null)
                        StopCoroutine(switchThornsCor);
                    switchThornsCor = StartCoroutine(SwitchingThorns(true));
                }
            }
            // Cleared so the next step only sees obstacles reported again by trigger-stay.
            obstaclesCount = 0;
        }
    }

    IEnumerator SwitchingThorns(bool state)
    {
        IsThornsEnabled = state;
        float curTime = 0f;
        float finishTime = enableTime;
        float startScale = disabledThornsScale;
        float finishScale = 1f;
        if (!state)
        {
            finishScale = disabledThornsScale;
            startScale = 1f;
            finishTime = disableTime;
        }
        // Starts partway through, based on the current scale, so a reversal mid-transition
        // continues smoothly. Example: scale 0.8 while enabling from 0.6 to 1 gives (0.8-0.6)/0.4
        // = 0.5, so half of enableTime counts as done.
        curTime = Mathf.Lerp(0, finishTime, (thornsScaleGO.transform.localScale.x - startScale) / (finishScale - startScale));
        while (curTime < finishTime)
        {
            // While frozen, time does not advance and the coroutine just waits.
            if(!isFreezed)
            {
                curTime += Time.deltaTime;
                float curScale = Mathf.Lerp(startScale, finishScale, curTime / finishTime);
                thornsScaleGO.transform.localScale = Vector3.one * curScale;
            }
            yield return null;
        }
        // Snaps to the exact final scale, since the last frame can overshoot or stop short.
        thornsScaleGO.transform.localScale = Vector3.one * finishScale;
    }

    private void MenuSceneAnimation() // Анимация вращения
    {
        if (!isUpped)
        {
            // самоприподнимание.
            isUpped = true;
            thornsScaleGO.transform.localScale = Vector3.one;
            // Raised once only; isUpped guards against lifting again.
            transform.position = new Vector3(transform.position.x, transform.position.y + startOffsetByY, transform.position.z);
        }
        if (menuAnimateCorutine == null)
        {
            menuAnimateCorutine = StartCoroutine(MenuAnimation());
        }
    }

    IEnumerator MenuAnimation()
    {
        float oldYPos = this.transform.position.y;
        while (true)
        {
            // The curve is sampled at absolute Time.time, and rotation is rebuilt from zero each
            // frame as Time.time * rotationSpeedAndDirection degrees about Y, not accumulated.
            float curveValue = animationCurve.Evaluate(Time.time);

            transform.position = new Vector3(transform.position.x, oldYPos + curveValue, transform.position.z);

            transform.rotation = Quaternion.Euler(Vector3.zero);
            transform.Rotate(Vector3.up * (Time.time * rotationSpeedAndDirection));

            yield return null;
        }
    }

    void IFreezableSkinPart.SwitchFreezeState(bool isFreezed)
    {
        this.isFreezed = isFreezed;
    }
}
