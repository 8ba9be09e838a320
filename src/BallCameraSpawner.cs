/*
 * On Start, reads the current level's type from GameProgressManager and instantiates the matching
 * camera prefab (Ice, Nature or Sand) under this object's parent, so it becomes a sibling of the
 * spawner. It then raises the static spawnCameraEvent so other components can react after the
 * camera exists.
 */
using DigitalRuby.EarthSkyWeather;
using System;
using UnityEngine;

public class BallCameraSpawner : MonoBehaviour
{
    [SerializeField] private GameObject IceBallCamera;
    [SerializeField] private GameObject NatureBallCamera;
    [SerializeField] private GameObject SandBallCamera;

    /// <summary>
    /// Static, so subscribers hear about every spawner in the scene and must unsubscribe
    /// themselves.
    /// </summary>
    public static event System.Action spawnCameraEvent;
    private void Start()
    {
        Init();
    }
    private void Init()
    {
        if(ManagerBase<GameProgressManager>.Instance.CurLevelData.levelType == Database.LevelType.Ice)
        {
            Instantiate(IceBallCamera, transform.parent);
        }
        else if (ManagerBase<GameProgressManager>.Instance.CurLevelData.levelType == Database.LevelType.Nature)
        {
            Instantiate(NatureBallCamera, transform.parent);
        }
        else if (ManagerBase<GameProgressManager>.Instance.CurLevelData.levelType == Database.LevelType.Sand)
        {
            Instantiate(SandBallCamera, transform.parent);
        }
        // Raised even when the level type matches none of the three branches, so listeners cannot
        // assume a camera was created.
        spawnCameraEvent?.Invoke();
    }
}
