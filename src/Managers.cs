/*
 * Gives each manager type a single scene instance and keeps one persistent root object that
 * exposes them. ManagerBase finds its instance on the first Awake or the first Instance access,
 * whichever comes first, and runs the subclass's OnInit once. Managers keeps the first copy alive
 * across scene loads and destroys any later duplicates.
 */
using UnityEngine;

public interface IManager { }

/// <summary>
/// A negative execution order makes manager Awake calls run before those of default-order scripts.
/// </summary>
[DefaultExecutionOrder(-1)]
public abstract class ManagerBase<ChildClass> : MonoBehaviour, IManager, ISaveable where ChildClass : ManagerBase<ChildClass>
{
    private static ChildClass instance;
    bool isInited = false;
    protected abstract void OnInit();

    /// <summary>
    /// The object is found on first access, so a use before its Awake still initializes it; Awake
    /// then finds instance already set and skips Init.
    /// </summary>
    public static ChildClass Instance
    {
        get
        {
            if (instance == null)
            {
                instance = (ChildClass)FindObjectOfType(typeof(ChildClass));
                instance.Init();
            }

            return instance;
        }
    }

    protected void Awake()
    {
        if (instance == null)
        {
            instance = (ChildClass)FindObjectOfType(typeof(ChildClass));
            Init();
        }
    }

    private void Init()
    {
        // A repeat call is caught before OnInit, so handlers are not subscribed a second time.
        if (isInited)
        {
            Destroy(gameObject);
            Debug.LogError("Multiple init of " + instance);
            return;
        }
        OnInit();
        isInited = true;
    }
}

public class Managers : MonoBehaviour
{
    private static Managers instance;
    
    public static bool IsExist => instance != null;

    public static MatchManager Match => ManagerBase<MatchManager>.Instance;
    public static MatchSetupManager MatchSetup => ManagerBase<MatchSetupManager>.Instance;
    public static MoneyManager Money => ManagerBase<MoneyManager>.Instance;
    public static RoleManager Role => ManagerBase<RoleManager>.Instance;

    void Start()
    {
        if (instance == this)
        {
            return;
        }

        // Any later Managers object, such as one from a reloaded scene, is destroyed so that only
        // the first persists.
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }

        // DontDestroyOnLoad needs a root object, so the object is detached from its parent first.
        transform.parent = null;
        DontDestroyOnLoad(gameObject);
        instance = this;
    }
}
