// Stand-in for UnityEngine.JsonUtility: FromJson over System.Text.Json, reading public fields (enums as numbers) as Unity's serializer does.
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }
}
