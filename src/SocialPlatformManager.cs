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

    public void Authenticate(Action EndCallback)
    {
    }
}
