/*
 * Applies per-level camera clear flags and background colour, and keeps the motion effect in step
 * with the blur setting. Init runs once, for the first instance, from Start or from the Instance
 * getter. It looks up the level number of the active scene and uses the first CameraSettings entry
 * that lists it.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Telranex;

public class CameraSettingsHelper : MonoBehaviour
{
	[SerializeField, Header("Параметры трансформа камеры")]
	private Vector3 position = new Vector3(0f, 12.28f, -10.39f);
	public Vector3 CamLocalPos { get { return position; } }

	[SerializeField, Range(0f, 1f)]
	public float scale = 1f;

	[SerializeField]
	List<CameraSettings> cameraSettingsList;

	static CameraSettingsHelper instance;
	public static CameraSettingsHelper Instance
	{
		get
		{
			if (instance == null)
			{
				// Accessing Instance before Start finds the object in the scene and initializes it
				// early; the later Start call then returns at once.
				FindObjectOfType<CameraSettingsHelper>().Init();
			}
			return instance;
		}
	}

	[SerializeField]
	AmplifyMotionEffect motionEffect;

	private void Start()
	{
		Init();
	}

	private void OnDestroy()
	{
		Telranex.Input.ChangeBlurEffectEvent -= OnChangeBlurEffect;
	}

	void Init()
	{
		if (instance != null)
		{
			return;
		}

		instance = this;

		var curScene = SceneManager.GetActiveScene().name;

		var curLevelData = Database.GetLevelData(curScene);

		var curCamSettings = cameraSettingsList.Find(x => x.levelNumberList.Contains(curLevelData.levelNumber));

		// A level listed in no entry keeps the camera's own clear flags and background.
		if (curCamSettings != null)
		{
			var camera = GetComponentInChildren<Camera>(true);
			if (camera != null)
			{
				camera.clearFlags = curCamSettings.clearFlags;
				camera.backgroundColor = curCamSettings.background;
			}
		}

		// The blur setting is read once here and then followed through ChangeBlurEffectEvent,
		// which OnDestroy unsubscribes.
		motionEffect.enabled = ManagerBase<SettingsManager>.Instance.blurEffect;
		Telranex.Input.ChangeBlurEffectEvent += OnChangeBlurEffect;
	}

	void OnChangeBlurEffect(bool state)
	{
		motionEffect.enabled = state;
	}

	[System.Serializable]
	private class CameraSettings
	{
		public List<int> levelNumberList;
		public CameraClearFlags clearFlags;
		public Color background;

	}
}
