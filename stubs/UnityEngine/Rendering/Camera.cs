// Stand-in for UnityEngine.Camera and CameraClearFlags: Camera.main, its settings, and a plain perspective projection onto the Screen; nothing is drawn.
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public class Camera : Behaviour
    {
        float fieldOfViewValue = 60f;
        CameraClearFlags clearFlagsValue = CameraClearFlags.Skybox;
        Color backgroundColorValue = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);

        // The first enabled camera tagged "MainCamera" on an active object.
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        // Vertical, in degrees.
        public float fieldOfView
        {
            get => fieldOfViewValue;
            set => fieldOfViewValue = Mathf.Clamp(value, 1e-5f, 179f);
        }

        public CameraClearFlags clearFlags
        {
            get => clearFlagsValue;
            set => clearFlagsValue = value;
        }

        public Color backgroundColor
        {
            get => backgroundColorValue;
            set => backgroundColorValue = value;
        }

        // Pixels from the bottom-left corner of the Screen; z is the depth in world units in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float width = Screen.width, height = Screen.height;
            float halfHeight = Mathf.Tan(fieldOfViewValue * 0.5f * Mathf.Deg2Rad);
            float halfWidth = halfHeight * width / height;
            float z = local.z;
            float depth = Mathf.Abs(z) < 1e-6f ? 1e-6f : z;
            float ndcX = local.x / (depth * halfWidth);
            float ndcY = local.y / (depth * halfHeight);
            return new Vector3((ndcX + 1f) * 0.5f * width, (ndcY + 1f) * 0.5f * height, z);
        }
    }
}
