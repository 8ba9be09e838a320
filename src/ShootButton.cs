/*
 * Drives the shoot button, power slider and power readout for the current ball. It tracks the
 * ball's BallMovement through the spawn event, or takes the existing ball at init. The button is
 * enabled only while the ball can shoot, and the readout is greyed otherwise. SetPower takes an
 * absolute 0..1 power, while IncPower adds a step through BallMovement and reads back the
 * normalized result. Shoot and power actions hide the players panel, and Update swaps the icon for
 * the readout after each change or while the ball moves.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ShootButton : MonoBehaviour, IInitializableUI
{
    [SerializeField] private PlayersPanel playersPanel;
    [SerializeField] private Text shootPowerText;
    [SerializeField] private Image shootIcon;
    [SerializeField] private GameObject shootButtonFrame;
    /// <summary>
    /// Seconds the power text stays visible after the last change.
    /// </summary>
    [SerializeField, Header("Время показа текста силы удара")] private float showPowerTimer = 2;
    [SerializeField] private Slider powerSlider;
    /// <summary>
    /// Frame rotation at full power; with the default 360, a power of 0.5 turns it 180 degrees.
    /// </summary>
    [SerializeField] private float maxRotZAngle = 360;

    private float lastTimePowerChange;
    private Button myButton;
    private BallMovement ballMovement;
    private Color shootPowerTextNormalCol;

    public void OnInitializeUI()
    {
        shootPowerTextNormalCol = shootPowerText.color;
        // Starting one timer length in the past keeps the readout hidden at start.
        lastTimePowerChange = -showPowerTimer;
        myButton = GetComponent<Button>();
        BallMovement.ChangeMoveStateEvent += OnBallChangeMoveState;
        LevelRestarter.UpdateHitsCountEvent += UpdateShootState;
        BallSpawner.SpawnBallEvent += OnSpawnBall;
        // Catches a ball that spawned before this subscription.
        if (BallSpawner.Ball != null)
        {
            OnSpawnBall(BallSpawner.Ball);
        }
    }

    private void OnDestroy()
    {
        BallMovement.ChangeMoveStateEvent -= OnBallChangeMoveState;
        LevelRestarter.UpdateHitsCountEvent -= UpdateShootState;
        BallSpawner.SpawnBallEvent -= OnSpawnBall;
    }

    private void OnSpawnBall(GameObject ballGO)
    {
        ballMovement = ballGO.GetComponent<BallMovement>();
    }

    private void OnBallChangeMoveState(BallMovement.MovementState movementState)
    {
        UpdateShootState();
    }

    private void UpdateShootState()
    {
        // Until a ball spawns, the button state is not touched.
        if (ballMovement == null) return;

        myButton.interactable = ballMovement.CanShoot();
        if (ballMovement.CanShoot())
        {
            shootPowerText.color = shootPowerTextNormalCol;
        }
        else
        {
            shootPowerText.color = myButton.colors.disabledColor;
        }
    }

    public void Shoot()
    {
        if (playersPanel.gameObject.activeSelf)
        {
            playersPanel.gameObject.SetActive(false);
        }

        Telranex.Input.FirePressBallPush();
    }

    public void SetPower(float value)
    {
        if (playersPanel.gameObject.activeSelf)
        {
            playersPanel.gameObject.SetActive(false);
        }

        lastTimePowerChange = Time.time;
        Telranex.Input.FireSetBallPower(value);
        // The value is a 0..1 fraction, and the cast truncates: 0.756 shows as 75.
        shootPowerText.text = ((int)(value * 100)).ToString();
        powerSlider.value = value;
        // The negative z angle turns the frame further as power grows.
        shootButtonFrame.transform.localEulerAngles = new Vector3(shootButtonFrame.transform.localEulerAngles.x, shootButtonFrame.transform.localEulerAngles.y, -powerSlider.value * maxRotZAngle);
    }

    public void IncPower(float value)
    {
        if (playersPanel.gameObject.activeSelf)
        {
            playersPanel.gameObject.SetActive(false);
        }

        lastTimePowerChange = Time.time;

        // BallMovement works in percent, so the fraction is scaled back up by 100.
        ballMovement.IncPower(value * 100);
        // Normalizes the ball's power into 0..1: power 30 in a range of 10 to 50 gives 0.5.
        powerSlider.value = (ballMovement.Power - ballMovement.MinPower) / (ballMovement.MaxPower - ballMovement.MinPower);
        shootPowerText.text = ((int)(powerSlider.value * 100)).ToString();
        shootButtonFrame.transform.localEulerAngles = new Vector3(shootButtonFrame.transform.localEulerAngles.x, shootButtonFrame.transform.localEulerAngles.y, -powerSlider.value * maxRotZAngle);
    }

    private void Update()
    {
        if (ballMovement == null) return;

        bool isShowPowerText = lastTimePowerChange + showPowerTimer > Time.time || ballMovement.CurMovementState == BallMovement.MovementState.Moving;
        shootPowerText.gameObject.SetActive(isShowPowerText);
        shootIcon.gameObject.SetActive(!isShowPowerText);

        // Polled every frame as well as on events, so the button follows CanShoot even without a
        // state-change event.
        UpdateShootState();
    }
}
