using System.Collections.Generic;
using Telranex;
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>The level's objects beside the straight way from the start hole to the finish (x = 0): traps, platforms,
        /// surfaces, triggers, the gate, the borders, the camera zones and views, the ghost replay; level 4 has the demo
        /// fly-over.</summary>
        static void BuildLevelObjects(Database.LevelData level)
        {
            LaserBlock(new Vector3(8f, 1f, 0f));
            PrisonTrap(new Vector3(-8f, 3f, 0f));
            FlyingPlatform(new Vector3(-8f, 1f, 10f));
            Surfaces();
            Triggers();
            Borders();
            CameraViews();
            Kit.Obj("SessionRecorder").AddComponent<BallSessionRecorder>();
            GameObject player = Kit.Obj("SessionPlayer");
            player.AddComponent<BallSessionPlayer>();
            Kit.Obj("Ghost", player.transform, false).AddComponent<MeshRenderer>();
            if (level.levelNumber == 4)
            {
                DemoFlight();
            }
        }

        /// <summary>Adds an entry to a serialized list of a private [Serializable] class, its fields set by name.</summary>
        static void AddEntry(Component component, string listField, params (string field, object value)[] values)
        {
            const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
            var list = (System.Collections.IList)component.GetType().GetField(listField, flags).GetValue(component);
            object entry = System.Activator.CreateInstance(list.GetType().GetGenericArguments()[0], true);
            foreach (var (field, value) in values)
            {
                entry.GetType().GetField(field, flags).SetValue(entry, value);
            }
            list.Add(entry);
        }

        static GameObject Box(string name, Vector3 position, Vector3 size, Transform parent = null, string layer = null, string tag = null, bool trigger = false)
        {
            GameObject go = Kit.Obj(name, parent);
            go.transform.position = position;
            BoxCollider box = go.AddComponent<BoxCollider>();
            box.size = size;
            box.isTrigger = trigger;
            go.layer = layer == null ? 0 : LayerMask.NameToLayer(layer);
            go.tag = tag ?? "Untagged";
            return go;
        }

        /// <summary>A unit cube mesh, for the mesh colliders the collider combiner merges.</summary>
        static Mesh Cube()
        {
            var mesh = new Mesh { name = "Cube" };
            var v = new List<Vector3>();
            for (int i = 0; i < 8; i++)
            {
                v.Add(new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f));
            }
            mesh.vertices = v.ToArray();
            mesh.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
            return mesh;
        }

        static GameObject MeshPart(string name, Transform parent, Vector3 position, Vector3 scale, string tag)
        {
            GameObject go = Kit.Obj(name, parent);
            go.transform.position = position;
            go.transform.localScale = scale;
            go.tag = tag;
            go.AddComponent<MeshCollider>().sharedMesh = Cube();
            return go;
        }

        static Waypoint Point(string name, Transform parent, Vector3 position, float moveSpeed, float waitTime)
        {
            GameObject go = Kit.Obj(name, parent);
            go.transform.position = position;
            return new Waypoint { gameObject = go, moveSpeed = moveSpeed, waitTime = waitTime };
        }

        /// <summary>A block moving to and fro along z with a laser that shoots towards the way (-x), 5 m long.</summary>
        static void LaserBlock(Vector3 at)
        {
            GameObject root = Kit.Obj("LaserBlock");
            root.tag = "Traps";
            root.transform.position = at;
            BlockTrap trap = root.AddComponent<BlockTrap>();
            trap.waypoints.Add(Point("Waypoint0", root.transform, at + new Vector3(0f, 0f, -2f), 1f, 1f));
            trap.waypoints.Add(Point("Waypoint1", root.transform, at + new Vector3(0f, 0f, 2f), 1f, 1f));
            trap.syncTime = 0.5;
            GameObject block = Box("Block", at, Vector3.one, root.transform, "Collider");
            Rigidbody body = block.AddComponent<Rigidbody>();
            body.useGravity = false;
            Kit.Set(block.AddComponent<BlockTrapTransform>(), "myRigidbody", body);
            GameObject laserGo = Kit.Obj("Laser", root.transform);
            laserGo.transform.position = at;
            LaserTrap laser = laserGo.AddComponent<LaserTrap>();
            Kit.Set(laser, "length", 5f);
            Kit.Set(laser, "colliderMask", (LayerMask)LayerMask.GetMask("Collider"));
            laser.waypoints.Add(new LaserTrap.LaserWaypoint { moveState = true, waitState = true });
            laser.waypoints.Add(new LaserTrap.LaserWaypoint { moveState = true, waitState = true });
            GameObject beam = Kit.Obj("Beam", laserGo.transform);
            beam.transform.rotation = Quaternion.Euler(0f, -90f, 0f);
            beam.AddComponent<LineRenderer>();
        }

        /// <summary>The prison trap: a frame that drops from its top to its bottom waypoint and rises again; its bars are
        /// merged into one collider on the PrisonTrap layer, switched off while it rests at the bottom.</summary>
        static void PrisonTrap(Vector3 top)
        {
            GameObject root = Kit.Obj("PrisonTrap");
            root.tag = "Traps";
            root.transform.position = top;
            PrisonTrap trap = root.AddComponent<PrisonTrap>();
            trap.topWaypoint = Kit.Obj("PrisonTop");
            trap.topWaypoint.transform.position = top;
            trap.botWaypoint = Kit.Obj("PrisonBottom");
            trap.botWaypoint.transform.position = top + Vector3.down * 2f;
            trap.waypoints.Add(new PrisonTrap.PTWaypoint { moveSpeed = 1f, waitTime = 1f });
            trap.waypoints.Add(new PrisonTrap.PTWaypoint { moveSpeed = 1f, waitTime = 1f });
            GameObject colliders = Kit.Obj("Colliders", root.transform);
            colliders.AddComponent<ColliderCombiner>().colliderGroups.Add(new ColliderCombiner.ColliderCombineGroup
            {
                groupTag = "PrisonTrapBar", newTag = "PrisonTrap", newLayer = "PrisonTrap"
            });
            MeshPart("Bar0", root.transform, top + new Vector3(-1f, 0f, 0f), new Vector3(0.2f, 2f, 2f), "PrisonTrapBar");
            MeshPart("Bar1", root.transform, top + new Vector3(1f, 0f, 0f), new Vector3(0.2f, 2f, 2f), "PrisonTrapBar");
        }

        /// <summary>A platform under "FlyingPlatforms" that flies to and fro along z at a steady 1 m/s.</summary>
        static void FlyingPlatform(Vector3 at)
        {
            GameObject root = Kit.Obj("FlyingPlatforms");
            GameObject platform = Box("FlyingPlatform", at, new Vector3(3f, 0.2f, 3f), root.transform, "Collider");
            FlyingPlatform flying = platform.AddComponent<FlyingPlatform>();
            Kit.Set(flying, "acceleration", 0f);
            Kit.Set(flying, "waypoints", new List<Waypoint>
            {
                Point("Waypoint0", root.transform, at + new Vector3(0f, 0f, -3f), 1f, 0f),
                Point("Waypoint1", root.transform, at + new Vector3(0f, 0f, 3f), 1f, 0f)
            });
        }

        /// <summary>The floor with its collision sound, the ice zone that turns it slippery, a pad that flashes when hit,
        /// the speed limiter and the repulse wall.</summary>
        static void Surfaces()
        {
            GameObject floor = Box("Floor", new Vector3(0f, -0.5f, 10f), new Vector3(30f, 1f, 40f), tag: "Floor");
            floor.GetComponent<Collider>().sharedMaterial = new PhysicMaterial("Grass");
            floor.AddComponent<AudioSource>();
            Kit.Set(floor.AddComponent<SurfaceSound>(), "clips", new List<AudioClipVolume> { new AudioClipVolume { clip = Kit.Clip("grassHit"), volume = 0.8f } });
            GameObject ice = Box("IceZone", new Vector3(8f, 0.5f, 14f), new Vector3(4f, 2f, 4f), layer: "Trigger", trigger: true);
            ice.GetComponent<Collider>().sharedMaterial = new PhysicMaterial("Ice") { dynamicFriction = 0.02f, staticFriction = 0.02f };
            ice.AddComponent<PhysicMatTrigger>();
            GameObject pad = Box("Pad", new Vector3(-4f, 0.5f, 16f), new Vector3(2f, 1f, 2f));
            Kit.Obj("PadMesh", pad.transform).AddComponent<MeshRenderer>().sharedMaterial = Kit.Material("PadMain");
            pad.AddComponent<SurfaceMaterialChanger>().collisionMaterial = Kit.Material("PadHit");
            Box("SpeedLimiter", new Vector3(8f, 2f, 18f), new Vector3(3f, 4f, 3f), layer: "Trigger", trigger: true).AddComponent<BallSpeedLimiterTrigger>();
            Box("RepulseWall", new Vector3(-6f, 1f, 19f), new Vector3(1f, 2f, 3f), layer: "RepulseWall");
        }

        /// <summary>The unsafe zone, the zone that shows a bridge, the gate before the finish and the out-of-bounds trigger.</summary>
        static void Triggers()
        {
            Box("UnsafeZone", new Vector3(8f, 0.5f, 8f), new Vector3(3f, 2f, 3f), layer: "Trigger", tag: "UnsafeZoneTrigger", trigger: true)
                .AddComponent<UnsafeZoneTrigger>();
            GameObject bridge = Kit.Obj("Bridge", active: false);
            Kit.Set(Box("EnableZone", new Vector3(-4f, 0.5f, 6f), new Vector3(2f, 2f, 2f), layer: "Trigger", trigger: true).AddComponent<EnableTrigger>(),
                "switchGameObjects", new List<GameObject> { bridge });
            GameObject gate = Kit.Obj("Gate");
            gate.transform.position = new Vector3(0f, 0f, 15f);
            GameObject sprite = Kit.Obj("OneLeft", gate.transform);
            Gate g = gate.AddComponent<Gate>();
            Kit.Set(g, "gateSprites", new List<GameObject> { sprite });
            Kit.Set(g, "laserGO", Kit.Obj("GateLaser", gate.transform));
            Kit.Set(g, "gateTower1Rend", Tower("Tower1", gate.transform));
            Kit.Set(g, "gateTower2Rend", Tower("Tower2", gate.transform));
            Kit.Set(g, "gateTowerOffMat", Kit.Material("GateTowerOff"));
            Box("OutOfBounds", new Vector3(0f, -5f, 10f), new Vector3(100f, 2f, 100f), tag: "ResetPosTrigger", trigger: true);
        }

        static Renderer Tower(string name, Transform parent)
        {
            MeshRenderer renderer = Kit.Obj(name, parent).AddComponent<MeshRenderer>();
            renderer.sharedMaterial = Kit.Material("GateTowerOn");
            return renderer;
        }

        /// <summary>The side borders: pieces merged at start into one "Border" collider on the Collider layer.</summary>
        static void Borders()
        {
            GameObject root = Kit.Obj("Borders");
            root.AddComponent<ColliderCombiner>().colliderGroups.Add(new ColliderCombiner.ColliderCombineGroup { groupTag = "BorderPart", newTag = "Border" });
            MeshPart("BorderLeft", root.transform, new Vector3(-15f, 0.5f, 10f), new Vector3(1f, 1f, 40f), "BorderPart");
            MeshPart("BorderRight", root.transform, new Vector3(15f, 0.5f, 10f), new Vector3(1f, 1f, 40f), "BorderPart");
        }

        /// <summary>What the cameras see and where they go: a tree that turns see-through between the follow camera and the
        /// ball, a wall behind the start that the follow camera stays in front of, snow falling from the start around the
        /// follow camera, the zones of the tracking camera, of the orbiting observe camera (with obstacles it avoids) and
        /// of the idle observe camera with its poses.</summary>
        static void CameraViews()
        {
            GameObject tree = Box("Tree", new Vector3(0f, 5f, -6f), new Vector3(2f, 12f, 2f), layer: "TransparentFX");
            MeshRenderer crown = Kit.Obj("TreeMesh", tree.transform).AddComponent<MeshRenderer>();
            crown.sharedMaterial = Kit.Material("TreeOpaque");
            tree.AddComponent<TranspMakerTag>().transpRendererMaterials.Add(new RendererMaterials { renderer = crown, materials = new List<Material> { Kit.Material("TreeSeeThrough") } });
            Box("BackWall", new Vector3(0f, 0f, -20f), new Vector3(30f, 80f, 1f), layer: "Collider", tag: "CamCutoff");
            GameObject snow = Kit.Obj("Snow");
            Kit.Set(snow.AddComponent<ParticleSystemScroller>(), "scrollTime", 10f);
            snow.AddComponent<MoveObjToCam>();
            Kit.Obj("Flakes", snow.transform).AddComponent<ParticleSystem>();

            GameObject tracking = Box("TrackingZone", new Vector3(-8f, 0.5f, 16f), new Vector3(3f, 2f, 3f), trigger: true);
            GameObject camPos = Kit.Obj("CamPos", tracking.transform);
            camPos.transform.position = new Vector3(-8f, 5f, 12f);
            TrackingCamController trackingCam = Kit.Set(tracking.AddComponent<TrackingCamController>(), "camPosGO", camPos);
            tracking.GetComponent<CamTrigger>().camController = Kit.Set(trackingCam, "lerpSpeed", 5f);

            GameObject observe = Box("ObserveZone", new Vector3(4f, 0.5f, 20f), new Vector3(3f, 2f, 3f), trigger: true);
            observe.AddComponent<CamTrigger>().camController = Object.FindObjectOfType<IdleObserveCamController>();
            GameObject orbit = Box("OrbitZone", new Vector3(-4f, 0.5f, 12f), new Vector3(3f, 2f, 3f), trigger: true);
            orbit.AddComponent<CamTrigger>().camController = Object.FindObjectOfType<MovableObserveCamController>();
            Box("OrbitObstacles", new Vector3(-4f, 1f, 12f), new Vector3(1f, 2f, 1f), layer: "CamObstacle", trigger: true);
            GameObject poses = Kit.Obj("ObserveCamPoses");
            poses.tag = "ObserveCamPoses";
            foreach (Vector3 p in new[] { new Vector3(-10f, 6f, 0f), new Vector3(10f, 6f, 10f), new Vector3(-10f, 6f, 24f) })
            {
                Kit.Obj("ObservePos", poses.transform).transform.position = p;
            }
        }

        /// <summary>Level 4's fly-over: the "DemoFlightPath" curve from the checkpoint over the finish and back, and its camera.</summary>
        static void DemoFlight()
        {
            BezierCurve path = Path("DemoFlightPath", null, new Vector3(0f, 0f, 20f), new Vector3(0f, 6f, 6f), new Vector3(6f, 8f, 16f), new Vector3(0f, 6f, 26f));
            DemoFlightParams flight = path.gameObject.AddComponent<DemoFlightParams>();
            Kit.Set(flight, "speedCurve", new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(2f, 1f)));
            Kit.Set(flight, "speed", 10f);
            // The distance-to-parameter table: the start and the end of the curve.
            AddEntry(flight, "distanceLerps", ("distance", 0f), ("lerp", 0f));
            AddEntry(flight, "distanceLerps", ("distance", path.length), ("lerp", 1f));
            GameObject camera = Kit.Obj("DemoFlightCamera");
            GameObject lens = Kit.Obj("Camera", camera.transform);
            lens.AddComponent<Camera>().enabled = false;
            lens.AddComponent<AudioListener>().enabled = false;
            camera.AddComponent<DemoFlightCamera>();
        }
    }
}
