/*
 * Holds an inspector integer and prefab and offers a static depth-first walk that collects every
 * descendant transform.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NewBehaviourScript : MonoBehaviour
{
    public int d;
    public GameObject prefab;
    void Start()
    {

    }

    private static List<Transform> GetAllTransforms(Transform parent)
    {
        List<Transform> allChildren = new List<Transform>();
        BuildTransformList(allChildren, parent);
        return allChildren;
    }

    private static void BuildTransformList(ICollection<Transform> transforms, Transform parent)
    {
        if (parent == null)
        {
            return;
        }

        // Each child is added before its own children, so a parent holding A (with A1) and B
        // yields A, A1, B; the parent itself is left out.
        foreach (Transform t in parent)
        {
            transforms.Add(t);
            BuildTransformList(transforms, t);
        }
    }
}
