/*
 * Exposes a read-only SaveEnabled flag set in the Inspector; holds no logic.
 */
using UnityEngine;

public class UnsafeZoneTrigger : MonoBehaviour
{
    public bool SaveEnabled => saveEnabled;
    [SerializeField] private bool saveEnabled;
}
