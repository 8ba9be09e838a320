// Stand-in for UnityEngine's Halo component: a glow that is only switched on or off; as in Unity, scripts have no public type for it and find it by its type name.
namespace UnityEngine
{
    internal sealed class Halo : Behaviour
    {
    }
}
