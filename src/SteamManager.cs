using Steamworks;

/// <summary>
/// Starts the Steam client API and runs its callbacks. Initialized stays false when Steam is not
/// running, and the Steam calls are then skipped.
/// </summary>
public class SteamManager : ManagerBase<SteamManager>
{
    public bool Initialized { get; private set; }

    protected override void OnInit()
    {
        Initialized = SteamAPI.Init();
        // The achievements can be read and set once the user's stats have been received.
        if (Initialized)
        {
            SteamUserStats.RequestCurrentStats();
        }
    }

    private void Update()
    {
        if (Initialized)
        {
            SteamAPI.RunCallbacks();
        }
    }

    private void OnDestroy()
    {
        // Only the copy that started Steam shuts it down.
        if (Initialized)
        {
            SteamAPI.Shutdown();
            Initialized = false;
        }
    }
}
