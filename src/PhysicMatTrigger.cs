/*
 * Swaps the physic material of every collider tagged colliderTag ("Floor" by default) to this
 * object's own collider material, and back again. Start records each tagged collider and its
 * original shared material in two parallel lists. ApplyTriggerPhysicMat gives all of them the
 * trigger material, and RestorePhysicMat puts each original back by index. Both calls rely on
 * Start having run first.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class PhysicMatTrigger : MonoBehaviour
{
    public string colliderTag = "Floor";
    private List<Collider> colliders;
    private List<PhysicMaterial> materials;

    private PhysicMaterial triggerMtl;

    void Start()
    {
        colliders = new List<Collider>();
        materials = new List<PhysicMaterial>();

        //работает как тайлмапа
        foreach (GameObject colliderGO in GameObject.FindGameObjectsWithTag(colliderTag))
        {
            Collider colliderHolder = colliderGO.GetComponent<Collider>();
            if (colliderHolder != null)
            {
                colliders.Add(colliderHolder);
                materials.Add(colliderHolder.sharedMaterial);
            }
        }

        //здесь используем сомещение с основным коллайдером
        triggerMtl = GetComponent<Collider>().sharedMaterial;
    }

    public PhysicMaterial ApplyTriggerPhysicMat()
    {
        for (int i = 0; i < colliders.Count; i++)
            colliders[i].sharedMaterial = triggerMtl;
        return triggerMtl;
    }

    public PhysicMaterial RestorePhysicMat()
    {
        for (int i = 0; i < colliders.Count; i++)
            colliders[i].sharedMaterial = materials[i];
        return null;
    }

}
