/*
 * Turns the trail object each LateUpdate to follow its owner's ball skin, which is matched by
 * Photon owner and searched for until found. BallRotation copies the ball's rotation, BallDir
 * faces along its velocity, and BallDirProjection faces along the velocity flattened onto the
 * horizontal plane. A zero velocity or projection keeps the last heading, and freezing stops all
 * updates.
 */
using UnityEngine;

public class TrailsRotator : Photon.PunBehaviour, IFreezableSkinPart
{
    public enum RotateType
    {
        BallRotation,
        BallDir,
        BallDirProjection
    }

    private BallSkinTransform ballSkinTransform;

    [SerializeField]
    private RotateType rotType;

    private bool isFreezed;

    /// <summary>
    /// LateUpdate runs after every Update, so the ball's movement for this frame is already
    /// applied.
    /// </summary>
    private void LateUpdate()
    {
        if (isFreezed)
        {
            return;
        }

        if (ballSkinTransform == null)
        {
            ballSkinTransform = SkinBase<BallSkinTransform>.instances.Find((x) => x.photonView.owner == photonView.owner);
        }
            
        if (ballSkinTransform != null)
        {
            if (rotType == RotateType.BallRotation)
            {
                transform.rotation = ballSkinTransform.transform.rotation;
            }
            else if (ballSkinTransform.Velocity != Vector3.zero)
            {
                if (rotType == RotateType.BallDirProjection)
                {
                    Vector3 projection = Vector3.ProjectOnPlane(ballSkinTransform.Velocity, Vector3.up);
                    // Straight vertical motion such as (0, -5, 0) projects to zero; the previous
                    // heading is kept instead of assigning a zero forward.
                    if (projection != Vector3.zero)
                    {
                        transform.forward = projection;
                    }
                }
                else
                {
                    transform.forward = ballSkinTransform.Velocity;
                }
            }
        }
    }

    void IFreezableSkinPart.SwitchFreezeState(bool isFreezed)
    {
        this.isFreezed = isFreezed;
    }
}
