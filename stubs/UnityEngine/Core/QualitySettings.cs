// Stand-in for UnityEngine.QualitySettings: holds the VSync count (0 off, 1 every frame); nothing is rendered.
namespace UnityEngine
{
    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }
}
