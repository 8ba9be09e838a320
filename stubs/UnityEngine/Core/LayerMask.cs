// Stand-in for UnityEngine.LayerMask: layer names come from the project's layer settings, which the host registers.
namespace UnityEngine
{
    public struct LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };
        static readonly string[] layers = new string[32];

        int mask;

        static LayerMask()
        {
            names.CopyTo(layers, 0);
        }

        public int value
        {
            get => mask;
            set => mask = value;
        }

        /// <summary>Host: names a user layer (8-31), as the project's tag and layer settings do.</summary>
        public static void Define(int layer, string name) => layers[layer] = name;

        public static int NameToLayer(string layerName) => System.Array.IndexOf(layers, layerName);

        public static int GetMask(params string[] layerNames)
        {
            int result = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer >= 0)
                {
                    result |= 1 << layer;
                }
            }
            return result;
        }

        public static implicit operator int(LayerMask m) => m.mask;

        public static implicit operator LayerMask(int intVal) => new LayerMask { mask = intVal };
    }
}
