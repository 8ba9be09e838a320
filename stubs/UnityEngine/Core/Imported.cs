// Stand-in for the engine parts the scripts only name: the Touch struct (touch lists that stay empty on this
// platform) and the UnityEngine.Scripting and UnityEngine.Assertions namespaces (imported, nothing used).
namespace UnityEngine
{
    public struct Touch
    {
    }
}

namespace UnityEngine.Scripting
{
    public sealed class PreserveAttribute : System.Attribute
    {
    }
}

namespace UnityEngine.Assertions
{
    public static class Assert
    {
    }
}
