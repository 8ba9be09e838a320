/*
 * Fades the glow material's _TintColor alpha with the skin's speed every frame, and holds it fully
 * opaque in the Menu scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(BallSkinTransform))]
public class SkinAqueduct : MonoBehaviour
{
    [SerializeField] private MeshRenderer glowMeshRenderer;

    [SerializeField]
    private float minAlpha = 0.2f;
    [SerializeField] [Header("За ед. скорости")]
    private float alphaPerSpeed = 0.1f;

    private BallSkinTransform ballSkinTransform;

    private void Start()
    {
        // Searches children too, inactive ones included.
        ballSkinTransform = GetComponentInChildren<BallSkinTransform>(true);
    }

    private void Update()
    {
        if(glowMeshRenderer.material.HasProperty("_TintColor"))
        {
            float alpha = 1f;
            if (SceneManager.GetActiveScene().name != "Menu")
            {
                // Example: speed 5 with alphaPerSpeed 0.1 gives 0.5, and the result is clamped
                // between minAlpha and 1.
                alpha = Mathf.Clamp(ballSkinTransform.Velocity.magnitude * alphaPerSpeed, minAlpha, 1f);
            }
            Color col = glowMeshRenderer.material.GetColor("_TintColor");
            col = new Color(col.r, col.g, col.b, alpha);
            glowMeshRenderer.material.SetColor("_TintColor", col);
        }
    }
}
