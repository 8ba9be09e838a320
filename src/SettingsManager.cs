using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the player's settings. The [Save] ones survive a restart.
/// </summary>
public class SettingsManager : ManagerBase<SettingsManager>
{
    /// <summary>
    /// Turns the power slider's value into the power change per unit of mouse movement.
    /// </summary>
    private const float POWER_SENSITIVITY_STEP = 0.01f;

    [Save]
    public float curSoundsVolume = 1f;
    [Save]
    public float curMusicVolume = 1f;

    [Save]
    public float curParticlesPercent = 100f;
    public float minParticlesPerc = 0f;
    public float maxParticlesPerc = 100f;

    [Save]
    public float curFieldOfView = 60f;
    public float minFieldOfView = 40f;
    public float maxFieldOfView = 90f;

    [Save]
    [SerializeField]
    private float sensitivity = 1f;
    [Save]
    public float sensPow = 5f;
    [Save]
    public bool invertRotation;
    [Save]
    public bool invertVertRotation;
    public float curPPIMulty = 1f;
    public float zoomIncreasingSensitivity = 10f;

    [Save]
    public bool blurEffect = true;
    [Save]
    public bool displayFPS;
    [Save]
    public bool isTimerAlwaysVisible;
    [Save]
    public int currentMaxFrameRate = 60;
    [Save]
    public bool vSync;
    [Save]
    public float timeScale = 1f;
    [Save]
    public InterfaceMirroringController.HandUse handUse = InterfaceMirroringController.HandUse.RightHand;

    /// <summary>
    /// Degrees per second.
    /// </summary>
    public float skyboxRotateSpeed = 1f;

    [Save]
    public string nickName = "";
    public string defaultNickName = "Player";

    /// <summary>
    /// "none" connects to the best region.
    /// </summary>
    [Save]
    [SerializeField]
    private CloudRegionCode curCloudRegion = CloudRegionCode.none;

    /// <summary>
    /// Regions the game does not offer; the scene fills the list.
    /// </summary>
    [SerializeField]
    private List<CloudRegionCode> excludedRegions = new List<CloudRegionCode>();

    public float Sensitivity
    {
        get => sensitivity;
        set => sensitivity = value;
    }

    public float HorSensitivity => sensitivity;
    public float VertSensitivity => sensitivity;

    /// <summary>
    /// Follows sensPow, the value of the shot-power slider.
    /// </summary>
    public float powerIncreasingSensitivity => sensPow * POWER_SENSITIVITY_STEP;

    public int curResolutionWidth => Screen.width;
    public int curResolutionHeight => Screen.height;

    public CloudRegionCode CurCloudRegion
    {
        get => curCloudRegion;
        set => curCloudRegion = value;
    }

    protected override void OnInit()
    {
    }

    public bool IsRegionExcluded(CloudRegionCode region)
    {
        return excludedRegions.Contains(region);
    }
}
