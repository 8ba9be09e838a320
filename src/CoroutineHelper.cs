/*
 * Publishes itself as the static Instance when UI initialisation calls OnInitializeUI, so other
 * code can start coroutines on it. Every scene load stops all coroutines running on it.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class CoroutineHelper : MonoBehaviour, IInitializableUI
{
	public static CoroutineHelper Instance { get; private set; }

	public void OnInitializeUI()
	{
		Instance = this;
		SceneManager.sceneLoaded += OnChangeScene;
	}

    private void OnDestroy()
    {
		SceneManager.sceneLoaded -= OnChangeScene;
	}

    private void OnChangeScene(Scene scene, LoadSceneMode mode)
    {
        StopAllCoroutines();
    }
}
