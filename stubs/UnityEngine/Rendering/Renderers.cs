// Stand-in for UnityEngine.Renderer, MeshRenderer, SkinnedMeshRenderer, LineRenderer and TrailRenderer: they hold their materials, enabled state and points; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        bool enabledValue = true;
        Material[] shared = Array.Empty<Material>();
        [NonSerialized] List<Material> ownInstances;

        public bool enabled
        {
            get => enabledValue;
            set => enabledValue = value;
        }

        public Material sharedMaterial
        {
            get => shared.Length > 0 ? shared[0] : null;
            set
            {
                Material[] next = shared.Length > 0 ? (Material[])shared.Clone() : new Material[1];
                next[0] = value;
                shared = next;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])shared.Clone();
            set => shared = (Material[])(value ?? Array.Empty<Material>()).Clone();
        }

        // As Unity: the first read copies the shared material into one this renderer owns and uses from then on.
        public Material material
        {
            get
            {
                if (shared.Length == 0 || shared[0] == null)
                {
                    return null;
                }
                sharedMaterial = Own(shared[0]);
                return shared[0];
            }
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get
            {
                shared = shared.Select(m => m == null ? null : Own(m)).ToArray();
                return (Material[])shared.Clone();
            }
            set => sharedMaterials = value;
        }

        Material Own(Material m)
        {
            ownInstances ??= new List<Material>();
            if (ownInstances.Contains(m))
            {
                return m;
            }
            var copy = new Material(m) { name = m.name + " (Instance)" };
            ownInstances.Add(copy);
            return copy;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = { Vector3.zero, Vector3.forward };

        public int positionCount
        {
            get => positions.Length;
            set
            {
                var next = new Vector3[Mathf.Max(0, value)];
                Array.Copy(positions, next, Mathf.Min(positions.Length, next.Length));
                positions = next;
            }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= positions.Length)
            {
                Debug.LogError($"LineRenderer.SetPosition index out of bounds! ({index} of {positions.Length})");
                return;
            }
            positions[index] = position;
        }

    }

    // The trail keeps the points its object passed in the last `time` seconds, sampled in each fixed step while it is enabled.
    public class TrailRenderer : Renderer
    {
        static readonly List<TrailRenderer> all = new List<TrailRenderer>();

        float timeValue = 5f;
        [NonSerialized] readonly List<(Vector3 position, float time)> points = new List<(Vector3, float)>();

        static TrailRenderer() => EngineLoop.PhysicsStep += Sample;

        public TrailRenderer() => all.Add(this);

        public float time
        {
            get => timeValue;
            set => timeValue = value;
        }

        public int positionCount => points.Count;

        public void Clear() => points.Clear();

        static void Sample()
        {
            all.RemoveAll(t => !t.IsAlive);
            foreach (TrailRenderer trail in all)
            {
                GameObject go = trail.gameObject;
                if (go == null || go.IsAsset || !go.activeInHierarchy || !trail.enabled)
                {
                    continue;
                }
                trail.points.RemoveAll(p => Time.time - p.time > trail.timeValue);
                // A point is added in every step even when the object has not moved, unlike Unity,
                // which adds one only once the object has moved farther than minVertexDistance
                // from the last point.
                trail.points.Add((trail.transform.position, Time.time));
            }
        }
    }
}
