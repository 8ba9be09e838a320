/*
 * Holds a list of collision audio clips paired with volumes.
 */
using System.Collections.Generic;
using UnityEngine;

public class SoundPack : MonoBehaviour
{
    public List<AudioClipVolume> collisionClips;
}
