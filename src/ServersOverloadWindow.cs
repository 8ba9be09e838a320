/// <summary>
/// Singleton window that opens itself whenever NetworkManager raises ServerOverloadedEvent,
/// unsubscribing when destroyed.
/// </summary>
public class ServersOverloadWindow : Window
{
    public static ServersOverloadWindow Instance
    {
        get;
        private set;
    }

    protected override void OnInit()
    {
        Instance = this;
        NetworkManager.ServerOverloadedEvent += Open;
    }

    void OnDestroy()
    {
        NetworkManager.ServerOverloadedEvent -= Open;
    }
}
