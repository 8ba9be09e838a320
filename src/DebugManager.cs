using System;
using UnityEngine;

/// <summary>
/// The debug flags. Their values here are the release ones: every cheat and unlock is off, the
/// social services are on. Only a scene or a test turns a flag on.
/// </summary>
public class DebugManager : ManagerBase<DebugManager>
{
    [Serializable]
    public class Params
    {
        public bool clearSaveButton;
        public bool teleportPanel;
        public bool unlockAllLevels;
        public bool unlockAllSkins;
        public bool endlessHits;
        public bool socialServices = true;
    }

    [SerializeField]
    private Params curParams = new Params();

    public Params CurParams => curParams;

    protected override void OnInit()
    {
    }
}
