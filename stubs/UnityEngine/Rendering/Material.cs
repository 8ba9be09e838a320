// Stand-in for UnityEngine.Material, Shader and RenderSettings: a material holds its shader name and the float, colour and texture-offset properties set on it; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        Shader(string name) => this.name = name;

        // Any name is found: the stand-in has no shader files to miss.
        public static Shader Find(string name)
        {
            if (!shaders.TryGetValue(name, out Shader shader))
            {
                shaders[name] = shader = new Shader(name);
            }
            return shader;
        }
    }

    // The property tables are replaced on every write, never changed in place, so a shallow copy of a material
    // (Instantiate) stays independent, as a copy does in Unity.
    public class Material : Object
    {
        Dictionary<string, float> floats = new Dictionary<string, float>();
        Dictionary<string, Color> colors = new Dictionary<string, Color>();
        Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();

        Material()
        {
        }

        public Material(Shader shader)
        {
            this.shader = shader;
            name = "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            floats = source.floats;
            colors = source.colors;
            offsets = source.offsets;
        }

        public Shader shader { get; set; }

        public Vector2 mainTextureOffset
        {
            get => offsets.TryGetValue("_MainTex", out Vector2 v) ? v : Vector2.zero;
            set => offsets = With(offsets, "_MainTex", value);
        }

        // A property exists once it was set (the host sets a material's properties when it makes it, as the shader declares them).
        public bool HasProperty(string name) => floats.ContainsKey(name) || colors.ContainsKey(name) || offsets.ContainsKey(name);

        public void SetFloat(string name, float value) => floats = With(floats, name, value);

        public float GetFloat(string name) => floats.TryGetValue(name, out float v) ? v : 0f;

        public void SetColor(string name, Color value) => colors = With(colors, name, value);

        public Color GetColor(string name) => colors.TryGetValue(name, out Color v) ? v : new Color(0f, 0f, 0f, 0f);

        static Dictionary<string, T> With<T>(Dictionary<string, T> table, string key, T value) => new Dictionary<string, T>(table) { [key] = value };
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
    }
}
