/*
 * Shows how many control points remain before a gate opens. Start records the towers' lit
 * material, hides every countdown sprite and subscribes to GolfHole's save-state event. Each
 * change recomputes the remaining count from BallHoleBeh.GetSavedCPCount. While points are
 * missing, the matching sprite, the laser and the lit towers are shown. Once enough points are
 * saved, the laser is hidden and both towers switch to the off material.
 */
using System.Collections.Generic;
using UnityEngine;

public class Gate : MonoBehaviour
{
    private List<GolfHole> GolfHoles
    {
        get { return GolfHole.Instances; }
    }

    [Separator("Логика", SeparatorAttribute.Colors.WHITE, 20f)]
    [SerializeField]
    private int needControlPoints = 1;

    [SerializeField]
    [Header("Назначать в порядке увеличения")]
    private List<GameObject> gateSprites;

    [SerializeField]
    private GameObject laserGO;

    [SerializeField]
    private Renderer gateTower1Rend;
    [SerializeField]
    private Renderer gateTower2Rend;
    [SerializeField]
    private Material gateTowerOffMat;
    private Material gateTowerOnMat;

    private int curSpriteIndex;

    private void Start()
    {
        // The lit material is taken from the first tower as the scene sets it, before any swap to
        // the off material.
        gateTowerOnMat = gateTower1Rend.material;

        GolfHole.changeSaveStateEvent += OnSaveControlPoint;

        foreach (var gateSprite in gateSprites)
        {
            gateSprite.SetActive(false);
        }

        UpdateGateSprite();
    }

    private void OnDestroy()
    {
        GolfHole.changeSaveStateEvent -= OnSaveControlPoint;
    }

    private void OnSaveControlPoint(GolfHole golfHole)
    {
        UpdateGateSprite();
    }

    private void UpdateGateSprite()
    {
        // The range check is needed because the index goes negative once enough points are saved.
        if (curSpriteIndex > -1 && curSpriteIndex < gateSprites.Count)
        {
            gateSprites[curSpriteIndex].SetActive(false);
        }

        // The sprite index is the remaining count minus one: with needControlPoints 3 and one
        // point saved, sprite 1 shows, meaning two are left.
        curSpriteIndex = needControlPoints - BallHoleBeh.GetSavedCPCount() - 1;
        
        if (BallHoleBeh.GetSavedCPCount() < needControlPoints)
        {
            gateSprites[curSpriteIndex].SetActive(true);

            laserGO.SetActive(true);

            gateTower1Rend.material = gateTowerOnMat;
            gateTower2Rend.material = gateTowerOnMat;
        }
        else
        {
            laserGO.SetActive(false);

            gateTower1Rend.material = gateTowerOffMat;
            gateTower2Rend.material = gateTowerOffMat;
        }
    }
}
