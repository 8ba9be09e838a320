/*
 * Holds merge settings but destroys its own GameObject in Start, so none of these fields are read.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Telranex
{
    public class MeshMerger : MonoBehaviour
    {
        public LayerMask excludeLayers;
        public List<string> excludeTags;

        public bool weldVertices = true;
        public float weldDistance = 0.1f;

        // Start is called before the first frame update
        void Start()
        {
            Destroy(gameObject);
        }
    }
}
