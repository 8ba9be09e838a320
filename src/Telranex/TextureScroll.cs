/*
 * Scrolls the renderer's main texture offset by speedX and speedY per second, from Update or
 * FixedUpdate as useFixedUpdate chooses; the other method returns at once.
 */
using UnityEngine;

namespace Telranex
{
    public class TextureScroll : MonoBehaviour
    {
        [SerializeField]
        private bool useFixedUpdate = true;

        public Renderer renderer;
        public Material mtl;
        public float speedX = 0.05f;
        public float speedY = 0.05f;


        void OnEnable()
        {
            renderer = GetComponent<Renderer>();
            // renderer.material gives this renderer its own material instance, so the offset
            // doesn't affect other renderers sharing the material.
            mtl = renderer.material;
        }

        void Update()
        {
            if (useFixedUpdate) return;


            // Picks up a material assigned after OnEnable, so the scroll keeps running on it.
            if (renderer.material != mtl)
            {
                mtl = renderer.material;
            }

            mtl.mainTextureOffset = mtl.mainTextureOffset + new Vector2(speedX * Time.deltaTime, speedY * Time.deltaTime);
        }

        void FixedUpdate()
        {
            if (!useFixedUpdate) return;


            if (renderer.material != mtl)
            {
                mtl = renderer.material;
            }

            mtl.mainTextureOffset = mtl.mainTextureOffset + new Vector2(speedX * Time.fixedDeltaTime, speedY * Time.deltaTime);
        }
    }
}
