/*
 * On each collision, plays one randomly chosen clip from the list, at a volume that grows with the
 * impact impulse. The audio pitch follows Time.timeScale, updated at Start and on every
 * ChangeTimeScaleEvent.
 */
using System.Collections.Generic;
using UnityEngine;

public class SurfaceSound : MonoBehaviour {
	[SerializeField] private bool isEnabled = true;
	[SerializeField] private float maxImpulse = 100;
	[SerializeField] private List<AudioClipVolume> clips;
	private AudioSource audioSource;
	bool IsEnabled => isEnabled;

	void Start () 
	{
		audioSource = GetComponent<AudioSource>();
		TimeScaleSetting.ChangeTimeScaleEvent += UpdatePitch;
		UpdatePitch();
	}

	void OnDestroy()
    {
		TimeScaleSetting.ChangeTimeScaleEvent -= UpdatePitch;
	}

	void UpdatePitch()
    {
		audioSource.pitch = Time.timeScale;
    }

    void OnCollisionEnter (Collision collision) 
	{
		PlaySound(collision);
	}

	public void PlaySound (Collision collision)
	{
		if (!IsEnabled) return;

		int rand;

		rand = Random.Range(0, clips.Count);

		var clip = clips[rand];
		// Impulse is normalised by maxImpulse and capped; 50 against 100 gives half the clip's
		// volume, and anything from 100 up gives full volume.
		var clampedImpulse = Mathf.Clamp(collision.impulse.magnitude / maxImpulse, 0f, 1f);
		audioSource.PlayOneShot(clip.clip, clip.volume * clampedImpulse);
	}
}
