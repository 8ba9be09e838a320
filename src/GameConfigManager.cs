using UnityEngine;

public class GameConfigManager : ManagerBase<GameConfigManager>
{
    [SerializeField]
    private string gameVersionNumber = "1.0.0";

    /// <summary>
    /// Rooms are stamped with it, and only rooms of the same version are joined.
    /// </summary>
    [SerializeField]
    private int gameConnectVersion = 1;

    public string GameVersionNumber => gameVersionNumber;
    public int GameConnectVersion => gameConnectVersion;

    protected override void OnInit()
    {
    }
}
