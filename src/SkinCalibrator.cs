/*
 * Cycles the ball mesh through a list of materials and mirrors the index onto the owner's trail
 * controllers. The index lives in the SKIN_CALIBRATOR_MATERIAL_INDEX player property. NextMaterial
 * only writes that property, and every copy, including the writer's, applies the material in
 * OnPlayerPropsUpdate, so all clients stay in step. The owner advances the index on a timer, or on
 * a ball-out event when changeMatInResetTrigger is set; in the Menu scene the timer always runs.
 */
using Photon;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(PhotonView))]
public class SkinCalibrator : PunBehaviour
{
    [SerializeField]
    MeshRenderer meshRenderer;

    float changeMatCooldown;
    [SerializeField]
    float changeMatFrequency = 0.5f;

    [SerializeField]
    List<Material> materials;

    public int CurMatIndex { get; private set; }

    [SerializeField]
    bool changeMatInResetTrigger;

    List<TrailMaterialController> trailMaterialControllers;

    PhotonPlayer owner;

    void Start()
    {
        // Only an object that may control sync listens for ball-out, so a single client advances
        // the index.
        if (GetComponentInChildren<BallSkinTransform>().IsPotentialSyncController)
        {
            BallReseter.outEvent += OnBallOut;
        }

        if (photonView.owner != null)
        {
            owner = photonView.owner;
        }
        else
        {
            owner = PhotonNetwork.player;
        }

        BallSkinTrail ballSkinTrail = SkinBase<BallSkinTrail>.instances.Find(x => x.photonView.owner == photonView.owner);
        if (ballSkinTrail != null)
        {
            trailMaterialControllers = new List<TrailMaterialController>(ballSkinTrail.GetComponentsInChildren<TrailMaterialController>(true));
            // Turns off the trails' own material changes so that only this index drives them.
            trailMaterialControllers.ForEach(x => x.changeMtls = false);
        }

        // Applies an index that is already stored on the owner before this object subscribes.
        if (owner.CustomProperties.ContainsKey("SKIN_CALIBRATOR_MATERIAL_INDEX"))
        {
            int skinCalibratorMatIndex = (int)owner.CustomProperties["SKIN_CALIBRATOR_MATERIAL_INDEX"];
            CurMatIndex = skinCalibratorMatIndex;
            meshRenderer.sharedMaterial = materials[CurMatIndex];

            if (trailMaterialControllers != null)
            {
                trailMaterialControllers.ForEach(x => x.SetMaterialByIndex(CurMatIndex));
            }
        }

        NetworkManager.playerPropsUpdateEvent += OnPlayerPropsUpdate;
    }

    void OnDestroy()
    {
        BallReseter.outEvent -= OnBallOut;

        NetworkManager.playerPropsUpdateEvent -= OnPlayerPropsUpdate;
    }

    void OnBallOut()
    {
        if (changeMatInResetTrigger)
        {
            NextMaterial();
        }
    }

    void OnPlayerPropsUpdate(PhotonPlayer player, ExitGames.Client.Photon.Hashtable properties)
    {
        if (player == owner)
        {
            if (properties.ContainsKey("SKIN_CALIBRATOR_MATERIAL_INDEX"))
            {
                if (owner.CustomProperties.ContainsKey("SKIN_CALIBRATOR_MATERIAL_INDEX"))
                {
                    int skinCalibratorMatIndex = (int)owner.CustomProperties["SKIN_CALIBRATOR_MATERIAL_INDEX"];

                    // Skips the work when the update carries the index already shown.
                    if (skinCalibratorMatIndex != CurMatIndex)
                    {
                        CurMatIndex = skinCalibratorMatIndex;
                        meshRenderer.sharedMaterial = materials[CurMatIndex];

                        if (trailMaterialControllers != null)
                        {
                            trailMaterialControllers.ForEach(x => x.SetMaterialByIndex(CurMatIndex));
                        }
                    }
                }
            }
        }
    }

    void Update()
    {
        // Re-acquires the trail controllers when the trail appears later or is replaced, and
        // reapplies the current index.
        if (trailMaterialControllers == null || trailMaterialControllers.Count == 0 || trailMaterialControllers.Any(x => x == null))
        {
            BallSkinTrail ballSkinTrail = SkinBase<BallSkinTrail>.instances.Find(x => x.photonView.owner == photonView.owner);
            if (ballSkinTrail != null)
            {
                trailMaterialControllers = new List<TrailMaterialController>(ballSkinTrail.GetComponentsInChildren<TrailMaterialController>(true));
                trailMaterialControllers.ForEach(x => x.changeMtls = false);
                trailMaterialControllers.ForEach(x => x.SetMaterialByIndex(CurMatIndex));
            }
        }

        // With a frequency of 0.5, the index advances twice a second.
        if ((owner.IsLocal && !changeMatInResetTrigger) || SceneManager.GetActiveScene().name == "Menu")
        {
            changeMatCooldown += Time.deltaTime;

            if (changeMatCooldown >= changeMatFrequency)
            {
                changeMatCooldown = 0;
                NextMaterial();
            }
        }
    }

    void NextMaterial()
    {
        int nextMatIndex = CurMatIndex + 1;

        // Wraps around: with 3 materials, index 2 moves to 0.
        if (nextMatIndex >= materials.Count)
        {
            nextMatIndex = 0;
        }

        NetworkManager.Instance.SetCustomProperty(owner, "SKIN_CALIBRATOR_MATERIAL_INDEX", nextMatIndex);
    }
}
