/*
 * When it wakes in the scene named "System", loads the scene named in sceneName, and destroys its
 * own object once any other scene is active.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneJumper : MonoBehaviour
{
	public string sceneName;

	void Awake()
	{
		if (SceneManager.GetActiveScene().name == "System")
		{
			SceneManager.LoadScene(sceneName);
		}
	}

	// Update is called once per frame
	void Update()
	{
		if (SceneManager.GetActiveScene().name != "System")
		{
			Destroy(gameObject);
		}
	}
}
