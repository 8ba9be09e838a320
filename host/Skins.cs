/*
 * Builds the placeholder prefabs for every ball skin from the Products table. Drone assembles one
 * colour variant: network views, a "Model" renderer painted with the variant's colour, a sound
 * pack of per-variant hit clips, and a BallSkinTransform that ties the level ball, those sounds
 * and the product's trail together. Special then adds each product's own behaviour and moving
 * parts. Trail, Effects, Shadow and Sound build the pieces every skin shares, and Paint gives
 * every material the same colour, tint and dissolve settings.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The skin prefabs that the game spawns by name (drones, trails, effects, shadow, the ball's sound), with blank
    /// placeholder art, registered in Resources as their prefabs are.
    /// </summary>
    public static class Skins
    {
        /// <summary>The workshop's products in the inspector's order: the data's name, the prefab's stem and the colour
        /// variants (a variant's prefab is the stem and its suffix).</summary>
        public static readonly (string product, string stem, (string suffix, Color color)[] variants)[] Products =
        {
            ("classic", "SkinClassic", new[] { ("", Color.white), ("Red", Color.red) }),
            ("scout", "SkinScout", new[] { ("", Color.green), ("Yellow", Color.yellow) }),
            ("airborne", "SkinAirborne", new[] { ("", Color.cyan), ("Magenta", Color.magenta) }),
            ("aqueduct", "SkinAqueduct", new[] { ("", Color.blue), ("Green", Color.green) }),
            ("hydra", "SkinHydra", new[] { ("", Color.red), ("Black", Color.black) }),
            ("watchmaker", "SkinWatchmaker", new[] { ("", Color.yellow), ("Gray", Color.gray) }),
            ("calibrator", "SkinCalibrator", new[] { ("", Color.white), ("Blue", Color.blue) }),
            ("re-shot", "SkinReshot", new[] { ("", Color.red), ("Gold", Color.yellow) }),
        };

        /// <summary>The drone prefab of a product's colour variant.</summary>
        public static GameObject Drone(string stem, string suffix, Color color)
        {
            // The variant's full name keys its prefab, material and clips, e.g. "SkinHydra" +
            // "Black" gives "SkinHydraBlack", while the base variant's empty suffix gives just
            // "SkinHydra".
            string name = stem + suffix;
            return Prefabs.Get(name, false, go =>
            {
                go.AddComponent<PhotonView>();
                go.AddComponent<PhotonTransformView>();
                // Only the watchmaker's model is skinned, because Special hangs its InnerBall bone
                // under this model's transform; every other product gets a plain mesh renderer.
                Renderer model = stem == "SkinWatchmaker" ? Kit.Obj("Model", go.transform).AddComponent<SkinnedMeshRenderer>()
                    : Kit.Obj("Model", go.transform).AddComponent<MeshRenderer>();
                // The material takes the variant's name, so the two colour variants of a product
                // never share a material.
                model.sharedMaterial = Paint(name, color);
                SoundPack sounds = go.AddComponent<SoundPack>();
                // The scout has no clips of its own: the ball sound's clips play for it.
                for (int i = 0; stem != "SkinScout" && i < (stem == "SkinCalibrator" ? 3 : 2); i++)
                {
                    // Calibrator variants get three clips (Hit0 to Hit2) and the others two, e.g.
                    // "SkinClassicRedHit0" and "SkinClassicRedHit1". For the scout, the loop's
                    // condition fails at once, so its list stays empty.
                    sounds.collisionClips.Add(new AudioClipVolume { clip = Kit.Clip(name + "Hit" + i), volume = 0.8f });
                }
                BallSkinTransform skin = go.AddComponent<BallSkinTransform>();
                Kit.Set(skin, "ballPrefab", Scenes.LevelBall);
                Kit.Set(skin, "_soundPack", sounds);
                // The trail is built from the stem rather than the full name, so both colour
                // variants of a product get the same trail prefab.
                Kit.Set(skin, "_trailPrefab", Trail(stem));
                // This runs last because some skins take the finished model: the calibrator and
                // re-shot receive it as their mesh renderer, and the watchmaker's bone is parented
                // under it.
                Special(stem, go, model);
            }, true);
        }

        static Material Paint(string name, Color color)
        {
            // The same three properties are set on every skin material. A dissolve amount of 1
            // here contrasts with the 0 given to the Dissolve material in Effects.
            Material m = Kit.Material(name);
            m.SetColor("_Color", color);
            m.SetFloat("_DissolveAmount", 1f);
            m.SetColor("_TintColor", color);
            return m;
        }

        /// <summary>
        /// Numbered white materials, e.g. Materials("Calibrator", 3) gives Calibrator0, Calibrator1
        /// and Calibrator2.
        /// </summary>
        static Material[] Materials(string name, int count) => Enumerable.Range(0, count).Select(i => Paint(name + i, Color.white)).ToArray();

        /// <summary>What each special skin is made of: its behaviour and the parts it moves.</summary>
        static void Special(string stem, GameObject go, Renderer model)
        {
            // Each of the eight stems in Products has a case below; a stem outside them gets no
            // extra parts.
            switch (stem)
            {
                case "SkinClassic":
                    // Neon stripes: Unity's Halo has no public type, so it is added by its type name.
                    Kit.Obj("Neon", go.transform).AddComponent(typeof(Behaviour).Assembly.GetType("UnityEngine.Halo"));
                    break;
                case "SkinScout":
                    go.AddComponent<SkinScout>();
                    Kit.Obj("SkinScoutGlow", go.transform).AddComponent<MeshRenderer>().sharedMaterial = Paint("SkinScoutGlow", Color.green);
                    break;
                case "SkinAirborne":
                    SkinAirborne airborne = go.AddComponent<SkinAirborne>();
                    GameObject detector = Kit.Obj("ObstacleDetector", go.transform);
                    // The detector sits on BallNotTriggerable, and its trigger sphere reaches 1.5
                    // units around the ball.
                    detector.layer = LayerMask.NameToLayer("BallNotTriggerable");
                    SphereCollider sphere = detector.AddComponent<SphereCollider>();
                    sphere.isTrigger = true;
                    sphere.radius = 1.5f;
                    Kit.Set(airborne, "obstacleDetector", sphere);
                    Kit.Set(airborne, "obstacleTriggerEvents", detector.AddComponent<TriggerEvents>());
                    GameObject thorns = Kit.Obj("Thorns", go.transform);
                    thorns.AddComponent<MeshRenderer>().sharedMaterial = Paint("Thorns", Color.gray);
                    Kit.Set(airborne, "thornsScaleGO", thorns);
                    // Only Default and Collider layers count as obstacles for the airborne skin.
                    Kit.Set(airborne, "obstacleMask", (LayerMask)LayerMask.GetMask("Default", "Collider"));
                    // The curve rises from 0 to 0.2 at time 2 and falls back to 0 at time 4.
                    Kit.Set(airborne, "animationCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(2f, 0.2f), new Keyframe(4f, 0f)));
                    break;
                case "SkinAqueduct":
                    MeshRenderer glow = Kit.Obj("SkinAqueductGlow", go.transform).AddComponent<MeshRenderer>();
                    glow.sharedMaterial = Paint("SkinAqueductGlow", Color.cyan);
                    Kit.Set(go.AddComponent<SkinAqueduct>(), "glowMeshRenderer", glow);
                    break;
                case "SkinHydra":
                    Kit.Obj("Heads", go.transform).AddComponent<Animator>();
                    go.AddComponent<SkinHydra>();
                    break;
                case "SkinWatchmaker":
                    // The bone hangs under the model, not the root, so the clockwork animator and
                    // skin move the inner ball through the skinned model.
                    GameObject bone = Kit.Obj("InnerBall", model.transform);
                    Kit.Obj("Clockwork", go.transform).AddComponent<Animator>();
                    Kit.Set(go.AddComponent<SkinWatchmaker>(), "innerBallBone", bone);
                    break;
                case "SkinCalibrator":
                    SkinCalibrator calibrator = go.AddComponent<SkinCalibrator>();
                    Kit.Set(calibrator, "meshRenderer", model);
                    // The skin's three materials match the three hit clips Drone gives calibrator
                    // variants.
                    Kit.Set(calibrator, "materials", Materials("Calibrator", 3).ToList());
                    break;
                case "SkinReshot":
                    Kit.Set(go.AddComponent<SkinReshot>(), "meshRenderer", model);
                    // The crown: its own networked part, woken by the skin.
                    GameObject crown = Kit.Obj("SkinReshotCrown", go.transform, false);
                    // The crown has a PhotonView of its own, separate from the drone's.
                    crown.AddComponent<PhotonView>();
                    // The floating curve goes 0, 1, 0 over one time unit, a single rise and fall.
                    Kit.Set(crown.AddComponent<SkinReshotCrown>(), "floatingCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f)));
                    Kit.Obj("SkinReshotCrown_G", crown.transform).AddComponent<MeshRenderer>().sharedMaterial = Paint("Crown", Color.yellow);
                    break;
            }
        }

        /// <summary>A product's trail: the trail renderer turned along the ball and the product's trail behaviours.</summary>
        public static GameObject Trail(string stem) => Prefabs.Get(stem.Replace("Skin", "Trail"), false, go =>
        {
            go.AddComponent<PhotonView>();
            // The trail renderer lives on a child "Line", so TrailsRotator can turn the root
            // without touching the renderer's settings.
            GameObject line = Kit.Obj("Line", go.transform);
            TrailRenderer renderer = line.AddComponent<TrailRenderer>();
            renderer.time = 1f;
            // The trail's base material is painted white under the prefab object's own name.
            renderer.sharedMaterial = Paint(go.name, Color.white);
            go.AddComponent<BallSkinTrail>();
            // Every product's trail turns by the ball direction's projection; the switch below
            // only adds extra behaviours.
            Kit.Set(go.AddComponent<TrailsRotator>(), "rotType", TrailsRotator.RotateType.BallDirProjection);
            switch (stem)
            {
                case "SkinAirborne":
                    TrailAirborne airborne = go.AddComponent<TrailAirborne>();
                    // The grounded material is the line's own material; the flying one is a
                    // separate cyan material.
                    Kit.Set(airborne, "groundedMat", renderer.sharedMaterial);
                    Kit.Set(airborne, "flyingMat", Paint("TrailFlying", Color.cyan));
                    break;
                case "SkinAqueduct":
                    go.AddComponent<TrailAqueduct>();
                    break;
                case "SkinHydra":
                    go.AddComponent<TrailAnimatorController>();
                    break;
                case "SkinCalibrator":
                    // Unlike the other trail parts, this controller goes on the Line child, the
                    // object holding the TrailRenderer.
                    Kit.Set(line.AddComponent<TrailMaterialController>(), "materials", Materials("CalibratorTrail", 3).ToList());
                    break;
            }
        }, true);

        /// <summary>The laser burn effect: its holder and particles, the dissolve material; the shadow part rides along.</summary>
        public static GameObject Effects => Prefabs.Get("BallEffects", false, go =>
        {
            go.AddComponent<PhotonView>();
            // LaserBlow is nested under a Laser holder on the effects root.
            Kit.Obj("LaserBlow", Kit.Obj("Laser", go.transform).transform);
            BallSkinEffects effects = go.AddComponent<BallSkinEffects>();
            Kit.Set(effects, "ballPrefab", Scenes.LevelBall);
            // The particle prefab is built the same way, by its own name, and holds only a bare
            // ParticleSystem.
            Kit.Set(effects, "particleSystemPrefab", Prefabs.Get("LaserParticles", false, p => p.AddComponent<ParticleSystem>()));
            Material dissolve = Kit.Material("Dissolve");
            // The dissolve starts at 0, while every material from Paint starts at 1.
            dissolve.SetFloat("_DissolveAmount", 0f);
            Kit.Set(effects, "dissolveMat", dissolve);
            // A copy of the shadow prefab rides inside the effects, renamed so it keeps the
            // shadow's own name instead of Unity's clone suffix.
            UnityEngine.Object.Instantiate(Shadow, go.transform).name = "BallShadow";
        }, true);

        /// <summary>The shadow under the ball, cast on the course's floors.</summary>
        public static GameObject Shadow => Prefabs.Get("BallShadow", false, go =>
        {
            go.AddComponent<PhotonView>();
            BallSkinShadow shadow = go.AddComponent<BallSkinShadow>();
            MeshRenderer rend = go.AddComponent<MeshRenderer>();
            rend.sharedMaterial = Kit.Material("Shadow");
            Kit.Set(shadow, "rend", rend);
            Kit.Set(shadow, "shadowSurfaceMask", (LayerMask)LayerMask.GetMask("Default", "Collider"));
            Kit.Set(shadow, "shadowSurfaceTags", new List<string> { "Floor" });
        }, true);

        /// <summary>The ball's local sound object, with the collision clips a skin without its own plays; a hit at the
        /// strongest shot's speed (BallManager's maxPower) sounds at full volume.</summary>
        public static GameObject Sound => Prefabs.Get("BallSound", false, go =>
            Kit.Set(Kit.Set(go.AddComponent<BallSkinSound>(), "collisionClips", new List<AudioClipVolume> { new AudioClipVolume { clip = Kit.Clip("ballHit"), volume = 0.8f } }),
                "maxImpulse", 25f), true);
    }
}
