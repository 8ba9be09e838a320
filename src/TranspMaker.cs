/*
 * Swaps materials on objects that block the line between this transform and a target. At a fixed
 * interval it casts a ray from the observed camera target, or otherwise the ball, toward this
 * object and collects TranspMakerTag components on colliders in transpMask. It compares them with
 * the previous pass: newly hit tags get their transparent materials, and tags no longer hit get
 * their initial materials back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TranspMaker : MonoBehaviour
{
    [SerializeField]
    private LayerMask transpMask;

    [SerializeField]
    private float recalcInterval = 0.1f;
    [SerializeField]
    private float raycastSphereRadius = 1f;
    private float recalcCooldown;

    private List<TranspMakerTag> prevHittedObjs = new List<TranspMakerTag>();
    private List<TranspMakerTag> curHittedObjs = new List<TranspMakerTag>();

    private GameObject BallGO
    {
        get { return BallSpawner.Ball; }
    }

    private void FixedUpdate()
    {
        // The cooldown subtracts the interval instead of resetting, so leftover time carries over.
        // With an interval of 0.1 and a fixed step of 0.02, a pass runs about every five steps.
        if (recalcCooldown < recalcInterval)
        {
            recalcCooldown += Time.fixedDeltaTime;
        }
        if (recalcCooldown >= recalcInterval)
        {
            recalcCooldown -= recalcInterval;
            UpdateRenderersLists();
            UpdateRenderersTransparency();
        }
    }

    private void UpdateRenderersLists()
    {
        // The old list is kept by reference and a fresh list is started, so the two passes can be
        // compared.
        prevHittedObjs = curHittedObjs;
        curHittedObjs = new List<TranspMakerTag>();
        GameObject targetObject = null;
        if (IdleObserveCamController.Instance.IsControllerEnabled && IdleObserveCamController.Instance.Target != null)
            targetObject = IdleObserveCamController.Instance.Target.gameObject;
        else
            targetObject = BallGO;
        // With no target, the current list stays empty and every previously hit tag is restored.
        if (targetObject != null)
        {
            // The ray runs from the target toward this transform and stops at the distance between
            // them.
            var dir = transform.position - targetObject.transform.position;
            var hits = Physics.RaycastAll(targetObject.transform.position, dir,
                dir.magnitude, transpMask);
            if (hits != null && hits.Length > 0)
            {
                curHittedObjs.Clear();
                foreach (var hit in hits)
                {
                    // Colliders without a TranspMakerTag on the same object are ignored.
                    TranspMakerTag tag = hit.collider.GetComponent<TranspMakerTag>();
                    if (tag != null)
                        curHittedObjs.Add(tag);
                }
            }
        }
    }

    private void UpdateRenderersTransparency()
    {
        // Tags hit in both passes are neither restored nor reapplied.
        foreach (var obj in prevHittedObjs)
            if (curHittedObjs.Find(x => x == obj) == null)
                RestoreMaterials(obj);
        foreach (var obj in curHittedObjs)
            if (prevHittedObjs.Find(x => x == obj) == null)
                ApplyMaterials(obj);
    }

    private void ApplyMaterials(TranspMakerTag tag)
    {
        // Assigning sharedMaterials swaps the renderer's material array without creating material
        // instances.
        foreach (var pair in tag.transpRendererMaterials)
            pair.renderer.sharedMaterials = pair.materials.ToArray();
    }

    private void RestoreMaterials(TranspMakerTag tag)
    {
        foreach (var pair in tag.initialRendererMaterials)
            pair.renderer.sharedMaterials = pair.materials.ToArray();
    }
}

/// <summary>
/// Pairs a renderer with the material list assigned to its slots, in slot order.
/// </summary>
[Serializable]
public class RendererMaterials
{
    public Renderer renderer;
    public List<Material> materials;
}
