using UnityEngine;
using System;
using Telranex;

public class SocialPlatformManager : ManagerBase<SocialPlatformManager>
{
    private bool IsEnabled
    {
        get
        {
            return DebugManager.Instance.CurParams.socialServices;
        }
    }

    public static event Action authenticateEvent;

    protected override void OnInit()
    {
        // Authentication is started on init with a null callback.
        Authenticate(null);
    }

    /// <summary>
    /// Signs in when the social services are enabled, then raises authenticateEvent; the callback
    /// runs in every case.
    /// </summary>
    public void Authenticate(Action EndCallback)
    {
        if (!IsEnabled)
        {
            EndCallback?.Invoke();
            return;
        }

        Social.localUser.Authenticate(success =>
        {
            authenticateEvent?.Invoke();
            EndCallback?.Invoke();
        });
    }
}
