/*
 * Pairs an audio clip with its own volume factor used at playback.
 */
using System;
using UnityEngine;

[Serializable]
public class AudioClipVolume
{
	public AudioClip clip;

	public float volume;
}
