/*
 * Scales the trail animator's playback speed with the owning ball's speed. The ball skin is
 * matched by Photon owner and searched for again each frame until found. Speed is updated only
 * while at least one trail renderer is enabled; otherwise the last value stays.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(BallSkinTrail))]
[RequireComponent(typeof(Animator))]
public class TrailAnimatorController : Photon.PunBehaviour
{
    private BallSkinTrail ballSkinTrail;
    private Animator animator;

    private BallSkinTransform ballSkinTransform;

    [SerializeField]
    private float minAnimatorSpeed;
    [SerializeField]
    private float maxAnimatorSpeed = 1;
    [SerializeField]
    private float minBallSpeed;
    [SerializeField]
    private float maxBallSpeed = 47;

    private void Start()
    {
        ballSkinTrail = GetComponent<BallSkinTrail>();
        animator = GetComponent<Animator>();
    }

    private void Update()
    {
        if(ballSkinTransform == null)
        {
            ballSkinTransform = SkinBase<BallSkinTransform>.instances.Find((x) => x.photonView.owner == photonView.owner);
        }

        // The shown state comes by RPC to every copy, other players' too.
        if (ballSkinTransform != null && ballSkinTrail.trails.Any(x => x.trailRenderer.enabled))
        {
            float lerpValue = 0;
            if (ballSkinTransform.Velocity.magnitude > maxBallSpeed)
            {
                lerpValue = 1;
            }
            else if (ballSkinTransform.Velocity.magnitude > minBallSpeed)
            {
                // With the default bounds of 0 and 47, a ball speed of 23.5 gives 0.5, or halfway
                // between the animator bounds; speeds above 47 give 1, and speeds at or below
                // minBallSpeed give 0.
                lerpValue = (ballSkinTransform.Velocity.magnitude - minBallSpeed) / (maxBallSpeed - minBallSpeed);
            }

            animator.speed = Mathf.Lerp(minAnimatorSpeed, maxAnimatorSpeed, lerpValue);
        }
    }
}
