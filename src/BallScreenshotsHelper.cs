/*
 * Lets the local player freeze their ball in place with a key and mirrors that freeze across
 * players through a Photon custom player property. Pressing freezeKeyCode toggles the state.
 * Freezing sets rigidbody constraints, freezes BallMovement and sets IS_DRONE_FREEZED on the local
 * player; unfreezing removes the property, releases the ball and sends it back through
 * BallReseter. Trail and skin-part visuals follow the property: the local player's are updated
 * directly, and other players' are updated whenever their properties change.
 */
using ExitGames.Client.Photon;
using UnityEngine;
using System.Collections.Generic;

public class BallScreenshotsHelper : MonoBehaviour
{
    new Rigidbody rigidbody;
    BallMovement ballMovement;
    BallReseter ballReseter;
    [SerializeField]
    KeyCode freezeKeyCode = KeyCode.Space;
    BallHoleBeh ballHoleBeh;

    private void Start()
    {
        rigidbody = GetComponent<Rigidbody>();
        ballMovement = GetComponent<BallMovement>();
        ballReseter = GetComponent<BallReseter>();
        ballHoleBeh = GetComponent<BallHoleBeh>();

        NetworkManager.playerPropsUpdateEvent += OnPlayerPropsUpdate;
        // Start applies the current state of the other players already listed, so their balls
        // already frozen are shown frozen.
        foreach (var player in RoleManager.Instance.Players)
        {
            OnPlayerPropsUpdate(player, player.CustomProperties);
        }
	}

    private void OnDestroy()
    {
        NetworkManager.playerPropsUpdateEvent -= OnPlayerPropsUpdate;
    }

    void OnPlayerPropsUpdate(PhotonPlayer player, Hashtable propertiesThatChanged)
    {
        // The local player's changes are skipped here because SwitchDroneFreezeState updates its
        // visuals itself.
        if (PhotonNetwork.player == player || propertiesThatChanged == null)
        {
            return;
        }

        if (propertiesThatChanged.ContainsKey("IS_DRONE_FREEZED"))
		{
            UpdateTrailFreezeState(player);
		}
    }

    public void SwitchDroneFreezeState()
    {
        // Only a stopped ball that is not on a control point can be toggled.
        if (ballMovement.CurMovementState != BallMovement.MovementState.Stopped || ballHoleBeh.IsBallOnCP)
		{
            return;
		}

        if (rigidbody.constraints == RigidbodyConstraints.None)
		{
            // Frozen constraints first, so the freeze of a stopped ball starts no BallStopping,
            // which would clear them a step later.
            rigidbody.constraints = RigidbodyConstraints.FreezeAll;
            ballMovement.FreezeBallState(true);
            NetworkManager.Instance.SetCustomProperty(PhotonNetwork.player, "IS_DRONE_FREEZED", true);
            UpdateTrailFreezeState(PhotonNetwork.player);
        }
		else
		{
            // Unfreezing sets the property to null; UpdateTrailFreezeState treats a player as
            // frozen only while the key is present.
            NetworkManager.Instance.SetCustomProperty(PhotonNetwork.player, "IS_DRONE_FREEZED", null);
            UpdateTrailFreezeState(PhotonNetwork.player);
            ballMovement.FreezeBallState(false);
            rigidbody.constraints = RigidbodyConstraints.None;
            // After release, the ball goes back to the last saved pose, or to the control point or
            // start pose when none is saved.
            if (!ballReseter.ResetToPos())
            {
                ballReseter.ResetToCPOrStartPos();
            }
        }
    }

    private void UpdateTrailFreezeState(PhotonPlayer player)
    {
        // The key's presence alone means frozen; its value is not read.
        bool isFreezed = player.CustomProperties.ContainsKey("IS_DRONE_FREEZED");

        var ballSkinTrails = BallSkinTrail.instances;
        var ballSkinTrail = ballSkinTrails.Find(x => x.photonView.owner == player);

        if (ballSkinTrail == null)
		{
            return;
		}

        if (isFreezed)
        {
            // A trail time of float.MaxValue keeps trail segments from fading while frozen;
            // unfreezing restores each trail's startTrailTime.
            ballSkinTrail.trails.ForEach(trail => trail.trailRenderer.time = float.MaxValue);
            ballSkinTrail.Animators.ForEach(animator => animator.enabled = false);
        }
        else
        {
            ballSkinTrail.trails.ForEach(trail => trail.trailRenderer.time = trail.startTrailTime);
            ballSkinTrail.Animators.ForEach(animator => animator.enabled = true);
        }

        // Skin parts of all players sit under the shared BallSkin object, inactive ones included,
        // so each part is matched to its owner through the nearest PhotonView on or above it.
        var freezables = BallSpawner.BallSkin.GetComponentsInChildren<IFreezableSkinPart>(true);

        new List<IFreezableSkinPart>(freezables).FindAll(freezable => ((Component)freezable).GetComponentInParent<PhotonView>().owner == player)
            .ForEach(freezable => freezable.SwitchFreezeState(isFreezed));
    }

    private void Update()
    {
        if (Input.GetKeyDown(freezeKeyCode))
        {
            SwitchDroneFreezeState();
        }
    }
}
