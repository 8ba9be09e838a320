/*
 * Tracks the physic-material trigger volumes the ball is inside as a stack. The most recently
 * entered trigger decides the material, which is exposed as CurPhysicMaterial.
 */
using System.Collections.Generic;
using UnityEngine;

public class BallPhysicMatChanger : MonoBehaviour, IInitializable
{
    [SerializeField]
    private PhysicMaterial icePhysMat;

    private List<PhysicMatTrigger> triggers = new List<PhysicMatTrigger>();
    private int triggerLayer;

    public PhysicMaterial IcePhysMat => icePhysMat;
    public PhysicMaterial CurPhysicMaterial { get; private set; }

    public void Init() 
    {
        triggerLayer = LayerMask.NameToLayer("Trigger");
    }

    private void OnTriggerEnter(Collider other) 
    {
        if (other.gameObject.layer == triggerLayer)
        {
            PhysicMatTrigger trigger = other.GetComponent<PhysicMatTrigger>();
            if (trigger != null) 
            {
                triggers.Add(trigger);
                CurPhysicMaterial = triggers[triggers.Count-1].ApplyTriggerPhysicMat();
            }
        }
    }

    private void OnTriggerExit(Collider other) 
    {
        if (other.gameObject.layer == triggerLayer)
        {
            PhysicMatTrigger trigger = other.GetComponent<PhysicMatTrigger>();
            if (trigger != null) 
            {
                triggers.Remove(trigger);
                // Example: inside A and then B, B applies. Leaving B restores its material, then A
                // is applied again. Leaving A first still ends with B applied.
                CurPhysicMaterial = trigger.RestorePhysicMat();
                if (triggers.Count > 0) 
                {
                    CurPhysicMaterial = triggers[triggers.Count-1].ApplyTriggerPhysicMat();
                }
            }
        }
    }
}
