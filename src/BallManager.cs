using UnityEngine;

/// <summary>
/// Settings shared by every ball: the shot power range and how fast the skin spins while rolling.
/// </summary>
public class BallManager : ManagerBase<BallManager>
{
    public float minPower = 2f;
    public float maxPower = 25f;

    [SerializeField]
    private float groundRotMulty = 1f;
    [SerializeField]
    private float rotMulty = 0.5f;
    [SerializeField]
    private float iceRotMulty = 0.3f;

    /// <summary>
    /// Spin multiplier while the ball touches something.
    /// </summary>
    public float GrounfRotMulty => groundRotMulty;
    /// <summary>
    /// Spin multiplier in the air.
    /// </summary>
    public float RotMulty => rotMulty;
    /// <summary>
    /// Extra factor on ice.
    /// </summary>
    public float IceRotMulty => iceRotMulty;

    protected override void OnInit()
    {
    }
}
