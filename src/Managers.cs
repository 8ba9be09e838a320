using UnityEngine;

public interface IManager { }

[DefaultExecutionOrder(-1)]
public abstract class ManagerBase<ChildClass> : MonoBehaviour, IManager, ISaveable where ChildClass : ManagerBase<ChildClass>
{
    private static ChildClass instance;
    bool isInited = false;
    protected abstract void OnInit();

    public static ChildClass Instance
    {
        get
        {
            // Lazy lookup for callers that run before Awake; if no object of this type exists,
            // Init throws.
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
        OnInit();
        // OnInit has already run when a repeat call is detected, so a second Init has subscribed
        // again before the object is destroyed.
        if (isInited)
        {
            Destroy(gameObject);
            Debug.LogError("Multiple init of " + instance);
            return;
        }
        isInited = true;
    }
}

public class Managers : MonoBehaviour
{
    private static Managers instance;
    
    public static bool IsExist => instance != null;

    void Start()
    {
        // Start may run again for the kept object after a scene load; the first instance stays and
        // later copies are destroyed.
        if (instance == this)
        {
            return;
        }

        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }

        DontDestroyOnLoad(gameObject);
        // DontDestroyOnLoad needs a root object, so the object is detached from its parent.
        transform.parent = null;
        instance = this;
    }
}
