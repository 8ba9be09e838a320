/*
 * Builds one playable level scene from a level's data, in a fixed order. The managers and UI come
 * first, and only when none exist yet. Then come the camera rig, the game starter, the restarter,
 * the ball spawner, four golf holes along x = 0 and the scene-wide triggers, and last the level
 * objects. The ball, aim, reset-position and camera prefabs go through Prefabs.Get, so they are
 * built once and shared by every level loaded in the run. Each hole gets an animator whose timed
 * states and end events drive its checkpoint steps.
 */
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>The plain level layout used for every level of the data: start hole, two checkpoint holes (one per hitsFromHole entry after the start), the finish hole, an out-of-bounds trigger,
        /// the ball spawner, the camera rig and the level's restarter.</summary>
        static void BuildLevel(Database.LevelData level)
        {
            // A level scene holds the Managers and UI prefabs too; once they are kept from an earlier scene their copies
            // would destroy themselves at once, so they are built only for a level that is the first scene.
            if (!Managers.IsExist)
            {
                BuildManagers();
                BuildUi();
            }
            // This lookup runs after BuildManagers and BuildUi, so a container they create is
            // found. If the scene has none, FindObjectOfType yields null and the restarter is
            // given null.
            var containers = Object.FindObjectOfType<SceneNamesContainer>();
            CameraRig();
            Kit.Obj("GameStarterFromLevel").AddComponent<GameStarterFromLevel>();
            Kit.Set(Kit.Obj("LevelRestarter").AddComponent<LevelRestarter>(), "levelInfoContainer", containers);
            // The ball and aim prefabs are cached by name, so a later level reuses the same
            // objects rather than building new ones.
            BallSpawner spawner = Kit.Obj("BallSpawner").AddComponent<BallSpawner>();
            Kit.Set(spawner, "ballPrefab", LevelBall);
            Kit.Set(spawner, "ballAimPrefab", Prefabs.Get("BallAim", false, go => Kit.Obj("Arrow", go.transform).AddComponent<MeshRenderer>()));
            Kit.Set(spawner, "ballAimMaterial", Kit.Material("BallAim"));
            // Ids run 0 to 3 along z = 0, 10, 15 and 20. The start hole shows no flag, the next
            // three show the checkpoint flag, and only hole 3 shows the finish flag.
            Hole("StartHole", 0, new Vector3(0f, 0f, 0f), false, false);
            Hole("CheckpointHole", 1, new Vector3(0f, 0f, 10f), true, false);
            Hole("CheckpointHole2", 2, new Vector3(0f, 0f, 15f), true, false);
            Hole("FinishHole", 3, new Vector3(0f, 0f, 20f), true, true);
            // The trigger lies 30 m below the course and spans 200 m by 200 m, so a ball that
            // drops off at any point is caught.
            GameObject outOfBounds = Kit.Obj("OutOfBounds");
            outOfBounds.tag = "ResetPosTrigger";
            outOfBounds.transform.position = new Vector3(0f, -30f, 0f);
            BoxCollider fall = outOfBounds.AddComponent<BoxCollider>();
            fall.isTrigger = true;
            fall.size = new Vector3(200f, 1f, 200f);
            // The spawn point and the music object carry tags, so they can be found by tag rather
            // than by a wired field.
            GameObject spawn = Kit.Obj("BallSpawnPos");
            spawn.tag = "BallSpawnPos";
            GameObject music = Kit.Obj("Music");
            music.tag = "Music";
            AudioSource musicSource = music.AddComponent<AudioSource>();
            // The 90 s clip loops for as long as the level runs.
            musicSource.clip = Kit.Clip("levelMusic", 90f);
            musicSource.loop = true;
            Kit.Set(music.AddComponent<MusicController>(), "syncMusic", true);
            // This must follow CameraRig: CameraViews finds the idle and movable observe
            // controllers with FindObjectOfType, and would get null if they were not built yet.
            BuildLevelObjects(level);
        }

        /// <summary>A golf hole: its trigger, flags, ball spot, platform, the wider trigger that closes its checkpoint
        /// (all but the finish), animator (with the animation events the hole's code waits for) and sound.</summary>
        static GolfHole Hole(string name, int id, Vector3 position, bool checkpoint, bool finish)
        {
            GameObject go = Kit.Obj(name);
            go.transform.position = position;
            // The 0.5 m trigger matches the ball's 0.5 m radius.
            SphereCollider trigger = go.AddComponent<SphereCollider>();
            trigger.isTrigger = true;
            trigger.radius = 0.5f;
            Animator animator = go.AddComponent<Animator>();
            animator.AddState("Idle", 0f);
            // SaveCP, UseCP and Finish each last 1 s and fire their end events at 1 s, which tells
            // GolfHole the step is over. CloseCP takes 0.5 s, and CloseCPInstant takes none.
            animator.AddState("InitCP", 0f, "InitCP", "");
            animator.AddState("SaveCP", 1f, "SaveCP", "InitCP");
            animator.AddEvent("SaveCP", 1f, "SaveControlPointEnd");
            animator.AddState("UseCP", 1f, "UseCP", "InitCP");
            animator.AddEvent("UseCP", 1f, "UseControlPointEnd");
            animator.AddState("CloseCP", 0.5f, "CloseCP", "InitCP");
            animator.AddState("CloseCPInstant", 0f, "CloseCPInstant", "");
            animator.AddState("Finish", 1f, "Finish", "");
            animator.AddEvent("Finish", 1f, "FinishEnd");
            GameObject cpFlag = Kit.Obj("CPFlag", go.transform, checkpoint);
            // FinishFlag is a child of CPFlag, so it is visible only while the checkpoint flag is
            // active. For the finish hole, both flags are passed as active.
            GameObject finishFlag = Kit.Obj("FinishFlag", cpFlag.transform, finish);
            GameObject ballPos = Kit.Obj("BallPos", go.transform);
            // The ball's spot sits 0.5 m above the hole, one ball radius, so a ball placed there
            // rests on the hole's level.
            ballPos.transform.localPosition = new Vector3(0f, 0.5f, 0f);
            GameObject platform = Kit.Obj("Platform", go.transform);
            platform.AddComponent<MeshRenderer>();
            // Holes 0 to 2 each get a 4 m by 4 m checkpoint-closing trigger on the Trigger layer.
            if (!finish)
            {
                Box("CPTrigger", position, new Vector3(4f, 2f, 4f), go.transform, "Trigger", trigger: true).AddComponent<DisableControlPointTrigger>();
            }
            GolfHole hole = go.AddComponent<GolfHole>();
            Kit.Set(hole, "holePlatform", platform);
            Kit.Set(hole, "holeId", id);
            Kit.Set(hole, "animator", animator);
            Kit.Set(hole, "cpFlagGO", cpFlag);
            Kit.Set(hole, "finishFlagGO", finishFlag);
            Kit.Set(hole, "ballPos", ballPos);
            Kit.Set(hole, "audioSource", go.AddComponent<AudioSource>());
            return Kit.Wire(hole);
        }

        /// <summary>The ball of a level: the ball prefab with its behaviours.</summary>
        public static GameObject LevelBall => Prefabs.Get("LevelBall", false, go =>
        {
            go.layer = LayerMask.NameToLayer("Ball");
            go.AddComponent<SphereCollider>().radius = 0.5f;
            // Gravity is off and drag is 1, so a struck ball, pushed with power 10 by
            // BallMovement, slows down on its own.
            Rigidbody body = go.AddComponent<Rigidbody>();
            body.useGravity = false;
            body.drag = 1f;
            Kit.Set(Kit.Set(go.AddComponent<BallMovement>(), "myRigidbody", body), "power", 10f);
            go.AddComponent<BallAimer>();
            go.AddComponent<BallHoleBeh>();
            go.AddComponent<BallCamController>();
            BallReseter reseter = go.AddComponent<BallReseter>();
            // The reset-position prefab is built the first time LevelBall is built, as a trigger
            // on the PrevPosition layer.
            Kit.Set(reseter, "resetPositionPrefab", Prefabs.Get("ResetPosition", false, p =>
            {
                p.layer = LayerMask.NameToLayer("PrevPosition");
                p.AddComponent<SphereCollider>().isTrigger = true;
                p.AddComponent<BallResetPosition>();
            }));
            go.AddComponent<BallLaserBeh>();
            Kit.On<BallPhysicMatChanger>(go);
            // A trigger child with TriggerEvents, separate from the ball's solid collider, used to
            // detect platforms.
            GameObject platformDetector = Kit.Obj("PlatformDetector", go.transform);
            platformDetector.AddComponent<SphereCollider>().isTrigger = true;
            platformDetector.AddComponent<TriggerEvents>();
            go.AddComponent<BallPlatformBeh>();
            go.AddComponent<BallUnsafeZoneBeh>();
            Kit.Set(go.AddComponent<BallRepulseInvertBeh>(), "collidersMask", (LayerMask)LayerMask.GetMask("RepulseWall"));
            go.AddComponent<BallScreenshotsHelper>();
            BallSkinner skinner = go.AddComponent<BallSkinner>();
            Kit.Set(skinner, "ballShadowPrefab", Skins.Shadow);
            Kit.Set(skinner, "ballEffectsPrefab", Skins.Effects);
            Skins.Sound.GetType();
        });

        /// <summary>The level's camera: the camera prefabs by level type and the camera controllers.</summary>
        static void CameraRig()
        {
            GameObject camera = Prefabs.Get("BallCamera", false, go =>
            {
                // The MainCamera tag lets Camera.main find this camera once it has been spawned.
                go.tag = "MainCamera";
                go.AddComponent<Camera>();
                go.AddComponent<AudioListener>();
                go.AddComponent<AudioSource>();
                DirCamera dirCamera = go.AddComponent<DirCamera>();
                Kit.Set(dirCamera, "cutoffMask", (LayerMask)LayerMask.GetMask("Collider"));
                Kit.Set(dirCamera, "curoffTags", new System.Collections.Generic.List<string> { "CamCutoff" });
                Kit.Set(dirCamera, "minAngleScale", new DirCamera.CamScale { scale = 0.2f, xAngle = 10f });
                Kit.Set(dirCamera, "maxAngleScale", new DirCamera.CamScale { scale = 0.8f, xAngle = 40f });
                go.AddComponent<TrackingCamera>();
                Kit.Set(go.AddComponent<TranspMaker>(), "transpMask", (LayerMask)LayerMask.GetMask("TransparentFX"));
                // The follow offset straight behind the ball, at the code's default distance: the camera, shared with the
                // tracking view, looks along it, and the zoom's angle tilts it down onto the ball.
                CameraSettingsHelper settings = Kit.Set(Kit.On<CameraSettingsHelper>(go), "position", new Vector3(0f, 0f, -16.09f));
                // The single settings entry applies to levels 1 and 5 and gives them a solid
                // dark-blue background.
                AddEntry(settings, "cameraSettingsList", ("levelNumberList", new System.Collections.Generic.List<int> { 1, 5 }),
                    ("clearFlags", CameraClearFlags.SolidColor), ("background", new Color(0.1f, 0.1f, 0.2f)));
            });
            BallCameraSpawner spawner = Kit.Obj("BallCameraSpawner").AddComponent<BallCameraSpawner>();
            // One camera prefab fills all three level-type slots, so every level type spawns the
            // same camera.
            Kit.Set(spawner, "IceBallCamera", camera);
            Kit.Set(spawner, "NatureBallCamera", camera);
            Kit.Set(spawner, "SandBallCamera", camera);
            GameObject controllers = Kit.Obj("CamControllers");
            controllers.AddComponent<DirCamController>().obstacleMask = LayerMask.GetMask("CamObstacle");
            controllers.AddComponent<IdleObserveCamController>();
            GameObject poses = Kit.Obj("ObserveCamPoses");
            poses.tag = "ObserveCamPoses";
            Kit.Obj("ObservePos", poses.transform).transform.position = new Vector3(0f, 10f, -10f);
            // The same cached LevelBall prefab is used by the spawner, so both refer to one
            // object.
            Kit.Set(controllers.AddComponent<MovableObserveCamController>(), "ballPrefab", LevelBall);
        }
    }
}
