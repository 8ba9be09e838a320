/*
 * Serializable per-scene hit record; the HitsToRestart property turns negative values into zero,
 * while hitsFromHole is a plain list.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class LvlHitsCount
{
    public string sceneName;
    [SerializeField]
    private int hitsToRestart;
    public int HitsToRestart
    {
        get { return hitsToRestart; }
        set
        {
            hitsToRestart = Mathf.Clamp(value, 0, int.MaxValue);
        }
    }

    public List<int> hitsFromHole = new List<int>();
}
