/*
 * Marks an object that TranspMaker may make transparent. It holds the transparent material sets
 * for each renderer and, from Start, a snapshot of each renderer's original materials used to
 * restore it.
 */
using System.Collections.Generic;
using UnityEngine;

public class TranspMakerTag : MonoBehaviour
{
    public List<RendererMaterials> transpRendererMaterials;

    [HideInInspector]
    public List<RendererMaterials> initialRendererMaterials;

    private void Start()
    {
        // Materials are copied into new lists, so later swaps do not alter the snapshot.
        initialRendererMaterials = new List<RendererMaterials>();
        foreach (var pair in transpRendererMaterials)
        {
            RendererMaterials newPair = new RendererMaterials();
            newPair.renderer = pair.renderer;
            newPair.materials = new List<Material>();
            foreach (var mat in pair.renderer.sharedMaterials)
                newPair.materials.Add(mat);
            initialRendererMaterials.Add(newPair);
        }
    }
}
