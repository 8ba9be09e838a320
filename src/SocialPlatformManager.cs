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
    /// The callback runs after the sign-in, whether it succeeded or not, and at once when the
    /// social services are off.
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
            if (success)
                authenticateEvent?.Invoke();
            EndCallback?.Invoke();
        });
    }
}
