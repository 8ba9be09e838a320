/*
 * Switches a trail between its grounded and flying materials according to the linked ball skin's
 * thorns state. Update keeps looking for that ball skin until it finds one. In the "Menu" scene it
 * takes any BallSkinTransform; elsewhere it takes the one owned by the same Photon player, or the
 * backup instance when only backup objects exist. A swap happens only when the current material is
 * the opposite one, so a trail showing some third material is left alone.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class TrailAirborne : Photon.PunBehaviour
{
    private BallSkinTransform ballSkinTransform;
    private SkinAirborne skinAirborne;

    private TrailRenderer trailRenderer;

    [SerializeField]
    private bool changeMtls = true;
    [SerializeField]
    private Material groundedMat;
    [SerializeField]
    private Material flyingMat;

    private void Start()
    {
        trailRenderer = GetComponentInChildren<TrailRenderer>(true);

        // Runs the lookup and material check right away instead of waiting for the first regular
        // Update.
        Update();
    }

    private void Update()
    {
        if (ballSkinTransform == null)
        {
            if (SceneManager.GetActiveScene().name == "Menu")
            {
                ballSkinTransform = FindObjectOfType<BallSkinTransform>();
            }
            else
            {
                ballSkinTransform = SkinBase<BallSkinTransform>.instances.Find((x) => x.photonView.owner == photonView.owner);
                if (ballSkinTransform == null)
                {
                    // The backup is used only when no non-backup skin exists at all.
                    if (SkinBase<BallSkinTransform>.instances.Any(x => !x.IsBackupObj) == false)
                    {
                        ballSkinTransform = SkinBase<BallSkinTransform>.BackupInstance;
                    }
                }
            }

            if (ballSkinTransform != null)
            {
                // The SkinAirborne component is fetched once, together with the ball skin; a null
                // result stops material changes.
                skinAirborne = ballSkinTransform.GetComponent<SkinAirborne>();
            }
        }

        if (skinAirborne != null && changeMtls)
        {
            if (skinAirborne.IsThornsEnabled && trailRenderer.sharedMaterial == groundedMat)
            {
                trailRenderer.sharedMaterial = flyingMat;
            }
            else if(skinAirborne.IsThornsEnabled == false && trailRenderer.sharedMaterial == flyingMat) 
            {
                trailRenderer.sharedMaterial = groundedMat;
            }
        }
    }
}
