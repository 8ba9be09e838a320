/*
 * Replaces many tagged MeshColliders with one combined collider per group, running once from
 * Start. For each group in colliderGroups, Merge chooses where to gather colliders. Under a
 * FlyingPlatform or PrisonTrap it takes only that parent's child colliders with the group tag;
 * otherwise it takes every active object with the tag in the scene.
 * ColliderCombineGroup.CombineMesh then merges the gathered meshes in world space and welds close
 * vertices. It puts the result on a new child object with a MeshCollider and destroys the sources.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Telranex
{
    public class ColliderCombiner : MonoBehaviour
    {
        [SerializeField] public List<ColliderCombineGroup> colliderGroups;

        void Start()
        {
            Merge();
        }

        public void Merge()
        {
            // The combined vertices are in world space and the new object is created at the
            // origin, so this object is moved to the origin with no rotation before the result is
            // parented under it.
            transform.position = Vector3.zero;
            transform.rotation = Quaternion.identity;
            foreach (ColliderCombineGroup group in colliderGroups)
            {
                List<GameObject> gos = null;
                // GetComponentInParent also checks this object itself, and these lookups rerun for
                // every group.
                var fPlatform = gameObject.GetComponentInParent<FlyingPlatform>();
                var flyingPlatforms = GameObject.Find("FlyingPlatforms");
                var trap = gameObject.GetComponentInParent<PrisonTrap>();
                var trapObjs = GameObject.FindGameObjectsWithTag("Traps");

                // During a scene-wide search the flying platforms and trap objects are
                // deactivated, because FindGameObjectsWithTag returns only active objects; this
                // keeps their colliders out of the scene-level group.
                if (fPlatform == null && trap == null)
                {
                    if(flyingPlatforms != null)
                        flyingPlatforms.SetActive(false);
                    if(trapObjs.Length > 0)
                    {
                        foreach (var trapObj in trapObjs)
                        {
                            trapObj.SetActive(false);
                        }
                    }
                        
                    gos = new List<GameObject>(GameObject.FindGameObjectsWithTag(group.groupTag));
                }
                else
                {
                    MeshCollider[] cols = null;
                    if(fPlatform != null)
                    {
                        cols = fPlatform.gameObject.GetComponentsInChildren<MeshCollider>();
                    }
                    else if(trap != null)
                    {
                        cols = trap.gameObject.GetComponentsInChildren<MeshCollider>();
                    }
                    
                    gos = new List<GameObject>();
                    // In this branch one of fPlatform and trap is non-null, so cols is always set
                    // here.
                    for (int i = 0; i < cols.Length; i++)
                    {
                        if (cols[i].gameObject.CompareTag(group.groupTag))
                        {
                            gos.Add(cols[i].gameObject);
                        }
                    }
                }
                    

                // A group with no tagged objects is skipped, but the reactivation below still
                // runs.
                if (gos.Count != 0)
                {
                    // Rebuilt each time so that colliders gathered by an earlier Merge call are
                    // not combined again.
                    group.sourceMeshCols = new List<MeshCollider>();

                    foreach (var item in gos)
                    {
                        var mCol = item.GetComponent<MeshCollider>();
                        // Tagged objects without a MeshCollider are left in place and are not
                        // destroyed.
                        if(mCol != null)
                        {
                            group.sourceMeshCols.Add(mCol);
                        }
                    }

                    var resutObject = group.CombineMesh(gameObject);

                    // Under a moving parent the combined collider gets a kinematic Rigidbody, so
                    // physics treats it as a moved body rather than a static collider.
                    if(fPlatform != null || trap != null)
                    {
                        var rigidbody = resutObject.AddComponent<Rigidbody>();
                        rigidbody.isKinematic = true;
                    }
                }

                // Reactivating after every group lets the next group's GameObject.Find and
                // FindGameObjectsWithTag calls see these objects again before they are
                // deactivated.
                if (flyingPlatforms != null)
                    flyingPlatforms.SetActive(true);
                if (trapObjs.Length > 0)
                {
                    foreach (var trapObj in trapObjs)
                    {
                        trapObj.SetActive(true);
                    }
                }
            }
        }

        /// <summary>
        /// Settings for one tag group. groupTag selects the sources, newTag and newLayer label the
        /// result, groupError is the per-axis weld tolerance and physicMaterial goes on the new
        /// collider.
        /// </summary>
        [System.Serializable]
        public class ColliderCombineGroup
        {
            public string groupTag;
            public string newTag = "Untagged";
            public string newLayer = "Collider";
            [HideInInspector] public List<MeshCollider> sourceMeshCols = new List<MeshCollider>();
            [HideInInspector] public List<CombineInstance> combineInstances = new List<CombineInstance>();
            public float groupError = 0.1f;
            public PhysicMaterial physicMaterial;

            public GameObject CombineMesh(GameObject parentGO)
            {
                combineInstances = new List<CombineInstance>();
                for (var i = 0; i < sourceMeshCols.Count; i++)
                {
                    var combineInstance = new CombineInstance();
                    combineInstance.mesh = sourceMeshCols[i].sharedMesh;
                    combineInstance.transform = sourceMeshCols[i].transform.localToWorldMatrix;
                    combineInstances.Add(combineInstance);
                }

                var resultMesh = new Mesh();
                // Passing true merges everything into one submesh, which ManualWeld relies on when
                // it reads and writes only submesh 0.
                resultMesh.CombineMeshes(combineInstances.ToArray(), true);
                // Weld creates the result object, named after groupTag, and rewrites the mesh
                // triangles in place.
                Weld(out var resultGO, ref resultMesh, true);
                resultMesh.MarkDynamic();

                resultGO.transform.SetParent(parentGO.transform);
                var col = resultGO.AddComponent<MeshCollider>();
                col.cookingOptions = MeshColliderCookingOptions.CookForFasterSimulation | MeshColliderCookingOptions.EnableMeshCleaning | MeshColliderCookingOptions.WeldColocatedVertices;
                col.sharedMesh = resultMesh;
                col.sharedMaterial = physicMaterial;
                resultGO.layer = LayerMask.NameToLayer(newLayer);
                resultGO.tag = newTag;
                foreach (var sourceCol in sourceMeshCols)
                {
                    // Destroy is deferred to the end of the frame, so the source objects still
                    // exist when this returns.
                    Destroy(sourceCol.gameObject);
                }
                
                return resultGO;
            }

            private void Weld(out GameObject resultGO, ref Mesh mesh, bool probuilderWeld = true)
            {
                resultGO = new GameObject(groupTag);
                ManualWeld(mesh);
            }

            /// <summary>
            /// Welds by redirecting triangle indices, not by moving or removing vertices. Each
            /// vertex not yet joined starts a group with every later vertex lying within groupError
            /// on all three axes. Every index of a group member is then replaced by the group's
            /// first vertex. With groupError 0.1, vertices 0 at (0,0,0), 1 at (0.05,0,0) and 2 at
            /// (0.3,0,0) form the group {0, 1}, so triangles using 1 now use 0 and vertex 2 is
            /// untouched. The pair test is quadratic in the vertex count.
            /// </summary>
            private void ManualWeld(Mesh mesh)
            {
                List<Vector3> vertices = new List<Vector3>();
                mesh.GetVertices(vertices);

                // joined stops a vertex already placed in a group from starting a group of its
                // own.
                bool[] joined = new bool[vertices.Count];
                int[] triangles = mesh.GetTriangles(0);
                List<List<int>> groups = new List<List<int>>();
                for (int i = 0; i < vertices.Count; i++)
                {
                    bool addedGroup = false;
                    for (int j = i + 1; j < vertices.Count; j++)
                    {
                        if (Mathf.Abs(vertices[i].x - vertices[j].x) <= groupError)
                        {
                            if (Mathf.Abs(vertices[i].y - vertices[j].y) <= groupError)
                            {
                                if (Mathf.Abs(vertices[i].z - vertices[j].z) <= groupError)
                                {
                                    if (!joined[i])
                                    {
                                        if (!addedGroup)
                                        {
                                            groups.Add(new List<int>());
                                            groups[groups.Count - 1].Add(i);
                                            groups[groups.Count - 1].Add(j);
                                            addedGroup = true;
                                        }
                                        else
                                        {
                                            //This section is for when a group already exists so we don't add a new group
                                            groups[groups.Count - 1].Add(j);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (addedGroup)
                    {
                        //This Section is for joining the group
                        for (int k = 0; k < groups[groups.Count - 1].Count; k++)
                        {
                            joined[groups[groups.Count - 1][k]] = true;
                        }
                    }
                }
                // Index 0 of each group is the kept vertex; every other member is rewritten across
                // the whole triangle array.
                for (int i = 0; i < groups.Count; i++)
                {
                    for (int j = 1; j < groups[i].Count; j++)
                    {
                        for (int k = 0; k < triangles.Length; k++)
                        {
                            if (triangles[k] == groups[i][j])
                            {
                                triangles[k] = groups[i][0];
                            }
                        }
                    }
                }
                // Writing the array back replaces the single submesh; the redirected vertices stay
                // in the vertex list, but no triangle uses them.
                mesh.triangles = triangles;
            }
        }
    }
}
