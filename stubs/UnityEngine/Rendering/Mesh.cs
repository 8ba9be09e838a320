// Stand-in for UnityEngine.Mesh and CombineInstance: vertices and triangles by sub-mesh, combined as Unity combines them; MeshCollider reads them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct CombineInstance
    {
        public Mesh mesh { get; set; }

        public Matrix4x4 transform { get; set; }
    }

    // The arrays are replaced, never changed in place, so a shallow copy of a mesh stays independent.
    public sealed class Mesh : Object
    {
        Vector3[] verts = Array.Empty<Vector3>();
        int[][] subMeshes = { Array.Empty<int>() };

        public Vector3[] vertices
        {
            get => (Vector3[])verts.Clone();
            set => verts = (Vector3[])(value ?? Array.Empty<Vector3>()).Clone();
        }

        // All sub-meshes' triangles; setting it leaves one sub-mesh.
        public int[] triangles
        {
            get => subMeshes.SelectMany(s => s).ToArray();
            set
            {
                int[] tris = (int[])(value ?? Array.Empty<int>()).Clone();
                if (tris.Length % 3 != 0 || tris.Any(i => i < 0 || i >= verts.Length))
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                    return;
                }
                subMeshes = new[] { tris };
            }
        }

        internal int VertexCount => verts.Length;

        internal int TriangleCount => subMeshes.Sum(s => s.Length) / 3;

        public void GetVertices(List<Vector3> vertices)
        {
            vertices.Clear();
            vertices.AddRange(verts);
        }

        public int[] GetTriangles(int submesh) => (int[])subMeshes[submesh].Clone();

        /// <summary>
        /// This does nothing here; in Unity it only marks the mesh's buffers for frequent updates
        /// and changes none of its data.
        /// </summary>
        public void MarkDynamic()
        {
        }

        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            var newVerts = new List<Vector3>();
            var newSubs = new List<List<int>>();
            foreach (CombineInstance ci in combine)
            {
                if (ci.mesh == null)
                {
                    continue;
                }
                int offset = newVerts.Count;
                newVerts.AddRange(useMatrices ? ci.mesh.verts.Select(v => ci.transform.MultiplyPoint3x4(v)) : ci.mesh.verts);
                if (!mergeSubMeshes || newSubs.Count == 0)
                {
                    newSubs.Add(new List<int>());
                }
                // Every sub-mesh of the instance's mesh goes into the result, unlike Unity, where
                // each CombineInstance adds only the sub-mesh its subMeshIndex names (0 by
                // default).
                newSubs[newSubs.Count - 1].AddRange(ci.mesh.subMeshes.SelectMany(s => s).Select(i => i + offset));
            }
            verts = newVerts.ToArray();
            subMeshes = newSubs.Count == 0 ? new[] { Array.Empty<int>() } : newSubs.Select(s => s.ToArray()).ToArray();
        }

        internal void LocalBounds(out Vector3 min, out Vector3 max)
        {
            min = max = verts.Length > 0 ? verts[0] : Vector3.zero;
            foreach (Vector3 v in verts)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
        }

        // The nearest front face (clockwise seen from the front, as Unity's) that the ray enters, in world space.
        internal bool Raycast(Matrix4x4 localToWorld, Vector3 o, Vector3 d, out float t, out Vector3 point, out Vector3 normal)
        {
            t = float.PositiveInfinity;
            point = normal = Vector3.zero;
            Vector3[] world = verts.Select(v => localToWorld.MultiplyPoint3x4(v)).ToArray();
            foreach (int[] tris in subMeshes)
            {
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    Vector3 a = world[tris[i]], e1 = world[tris[i + 1]] - a, e2 = world[tris[i + 2]] - a;
                    Vector3 p = Vector3.Cross(d, e2);
                    float det = Vector3.Dot(e1, p);
                    if (det < 1e-9f)
                    {
                        continue;
                    }
                    Vector3 s = o - a;
                    float u = Vector3.Dot(s, p) / det;
                    if (u < 0f || u > 1f)
                    {
                        continue;
                    }
                    Vector3 q = Vector3.Cross(s, e1);
                    float v = Vector3.Dot(d, q) / det;
                    if (v < 0f || u + v > 1f)
                    {
                        continue;
                    }
                    float dist = Vector3.Dot(e2, q) / det;
                    if (dist >= 0f && dist < t)
                    {
                        t = dist;
                        normal = Vector3.Cross(e1, e2).normalized;
                    }
                }
            }
            if (float.IsPositiveInfinity(t))
            {
                t = 0f;
                return false;
            }
            point = o + d * t;
            return true;
        }
    }
}
