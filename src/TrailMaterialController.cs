/*
 * Cycles a trail through a list of materials on a timer and scrolls the texture offset every
 * frame. Init runs once, from Start or from the first SetMaterialByIndex call, finds the trail
 * renderer and applies the first material. Update adds elapsed time to a cooldown and moves to the
 * next material once the cooldown passes, wrapping after the last. Freezing through
 * IFreezableSkinPart stops both cycling and scrolling.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(TrailRenderer))]
public class TrailMaterialController : MonoBehaviour, IFreezableSkinPart
{
    private TrailRenderer trailRenderer;

    [SerializeField]
    private List<Material> materials;

    public bool changeMtls = true;
    [SerializeField]
    private float cooldown = 1;
    [ReadonlyInspector]
    private Material curMaterial;
    private float curCooldown;

    [SerializeField]
    private float offsetXSpeed = 1;
    [SerializeField]
    private float offsetYSpeed = 1;
    private Vector2 materialOffset;

    private bool isInited;
    private bool isFreezed;

    private void Start()
    {
        Init();
    }

    private void Init()
    {
        if (isInited)
        {
            return;
        }
        isInited = true;

        trailRenderer = GetComponentInChildren<TrailRenderer>(true);

        if (changeMtls)
        {
            ApplyNextMaterial();
        }
        // The offset is read after the first swap, so scrolling starts from that material's own
        // offset.
        materialOffset = trailRenderer.material.mainTextureOffset;
    }

    private void Update()
    {
        if (isFreezed)
        {
            return;
        }
        if (changeMtls)
        {
            curCooldown += Time.deltaTime;
            if (curCooldown > cooldown)
            {
                ApplyNextMaterial();
            }
        }
        // The offset builds up in a field: offsetXSpeed 1 at 60 fps adds about 0.0167 per frame.
        materialOffset += new Vector2(offsetXSpeed * Time.deltaTime, offsetYSpeed * Time.deltaTime);
        trailRenderer.material.mainTextureOffset = materialOffset;
    }

    private void ApplyNextMaterial()
    {
        curCooldown = 0;
        if (materials == null || materials.Count == 0)
        {
            return;
        }

        int nextMatIndex = 0;
        if (curMaterial != null)
        {
            // IndexOf gives -1 for a material not in the list, so cycling restarts at 0; after the
            // last material, Count is wrapped below.
            nextMatIndex = materials.IndexOf(curMaterial) + 1;
        }

        SetMaterialByIndex(nextMatIndex);
    }

    public void SetMaterialByIndex(int index)
    {
        Init();

        if (materials.Count == 0)
        {
            return;
        }

        if(index >= materials.Count)
        {
            index = 0;
        }

        // Reading material gave the renderer its own copy of the current one; that copy goes with the swap (before the
        // first swap the renderer may still show its prefab's material, which is kept).
        if (curMaterial != null)
        {
            Destroy(trailRenderer.material);
        }

        curMaterial = materials[index];
        trailRenderer.sharedMaterial = curMaterial;
    }

    /// <summary>
    /// Freezing only stops Update; SetMaterialByIndex still works.
    /// </summary>
    void IFreezableSkinPart.SwitchFreezeState(bool isFreezed)
    {
        this.isFreezed = isFreezed;
    }
}
