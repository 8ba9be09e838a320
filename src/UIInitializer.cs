/*
 * Keeps one persistent UI root. The first instance initializes every IInitializableUI below it,
 * detaches itself, survives scene loads, and opens the main menu if it started in the Menu scene.
 * Later copies destroy themselves.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class UIInitializer : MonoBehaviour
{
    public static UIInitializer Instance { get; private set; }

    bool isLoadedFromMenu;

    private void Start()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }

        isLoadedFromMenu = SceneManager.GetActiveScene().name == "Menu";

        // Passing true includes inactive children, so panels hidden in the scene are initialized
        // too.
        var initializers = GetComponentsInChildren<IInitializableUI>(true);
        foreach (var initializer in initializers)
        {
            initializer.OnInitializeUI();
        }
        
        // Detaching comes first because DontDestroyOnLoad applies only to root objects.
        transform.SetParent(null);
        DontDestroyOnLoad(gameObject);

        if (isLoadedFromMenu)
        {
            MenuWindow.Instance.Open();
        }
    }
}
