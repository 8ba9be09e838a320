/*
 * Checks the level cameras and the menu scene's motion. In a level it covers the follow camera's
 * tilt under zoom and drag and its stop before back walls, trees turning see-through, and the
 * tracking, observe and orbit controllers switched by trigger zones. It also covers level 4's demo
 * flight and the camera's level settings and field of view. In the menu it covers the camera's
 * path drift, the rolling ball and the turning skybox. Touch, Shoot, UntilStopped, AssertClean and
 * the generic Field come from LevelObjectsTests through the static using.
 * CamControllerBase.ActiveController tells which controller holds the view, and positions and
 * angles are checked within ranges.
 */
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Tests.LevelObjectsTests;

namespace Tests
{
    /// <summary>Issue "Level objects, cameras, ghost replay and the menu scene's motion": the level's cameras and the
    /// menu scene's motion.</summary>
    public class CameraTests
    {
        static Transform Cam => GameObject.FindWithTag("MainCamera").transform;

        /// <summary>
        /// BallSpawner.Ball only exists once a level is playing, so this is read only after
        /// PlayLevel.
        /// </summary>
        static Vector3 Ball => BallSpawner.Ball.transform.position;

        [Fact]
        public void Follow_camera_tilts_with_the_zoom_turns_with_a_vertical_drag_and_stays_before_the_back_wall() => Sandbox.Run(() =>
        {
            Game.Start();
            Steps.PlayLevel();
            EngineLoop.Frames(60);
            Assert.Equal(CamControllerBase.ActiveController, DirCamController.Instance);
            // Fully zoomed out the camera is turned 40° up around the ball, which is in the middle of the view; 48 m away it
            // would stand behind the wall at z = -20: it is pulled in front of it.
            Assert.InRange(Cam.eulerAngles.x, 39.9f, 40.1f);
            // An angle under 1° between the camera's forward and the ball's direction means the
            // ball is centred in the view.
            Assert.InRange(Vector3.Angle(Cam.forward, Ball - Cam.position), 0f, 1f);
            Assert.InRange(Cam.position.z, -19.6f, -19f);

            // 5 scale units a second (zoomSpeed) for 0.1 s: halfway, the zoom's angle is 25°.
            Game.Call("ZoomButton.ButtonDownAddZoom");
            EngineLoop.Frames(6);
            Game.Call("ZoomButton.ButtonUpAddZoom");
            // The button was held for six frames and then released; 90 further frames let the
            // camera settle at the new scale.
            EngineLoop.Frames(90);
            Assert.InRange(CameraSettingsHelper.Instance.scale, 0.49f, 0.51f);
            Assert.InRange(Cam.eulerAngles.x, 24.5f, 25.5f);

            // A vertical drag turns it 10° further up, the ball still in the middle.
            Telranex.Input.FireTouchRotateBall(new Vector2(0f, 2f));
            EngineLoop.Frames(90);
            // The 25° left by the zoom plus the drag's 10° gives 35°.
            Assert.InRange(Cam.eulerAngles.x, 34.5f, 35.5f);
            Assert.InRange(Vector3.Angle(Cam.forward, Ball - Cam.position), 0f, 1f);
            AssertClean();
        });

        [Fact]
        public void Follow_camera_stays_before_the_nearer_of_two_walls_behind_the_ball() => Sandbox.Run(() =>
        {
            Game.Start();
            Steps.PlayLevel();
            // A copy of the back wall at z = -10 stands nearer the ball than the original at -20.
            Object.Instantiate(GameObject.Find("BackWall"), new Vector3(0f, 0f, -10f), Quaternion.identity);
            EngineLoop.Frames(60);
            // The camera stops just in front of the nearer copy, between -9.6 and -9, instead of
            // near -19.
            Assert.InRange(Cam.position.z, -9.6f, -9f);
            AssertClean();
        });

        [Fact]
        public void Snow_falls_from_the_start_and_follows_the_level_camera() => Sandbox.Run(() =>
        {
            Game.Start();
            Steps.PlayLevel();

            Transform snow = GameObject.Find("Snow").transform;
            // The snow is parented to the level camera and already playing, with no frame stepped
            // after PlayLevel.
            Assert.Equal(Cam, snow.parent);
            Assert.True(snow.GetComponentInChildren<ParticleSystem>().isPlaying);
        });

        [Fact]
        public void Tree_between_camera_and_ball_turns_see_through_and_back() => Sandbox.Run(() =>
        {
            Game.Start();
            Steps.PlayLevel();
            Renderer tree = GameObject.Find("TreeMesh").GetComponent<Renderer>();
            EngineLoop.Frames(30);
            // At the start the tree stands between camera and ball, so it has its see-through
            // material.
            Assert.Equal("TreeSeeThrough", tree.sharedMaterial.name);

            Shoot(0.3f, 0f);
            UntilStopped();
            EngineLoop.Frames(30);
            // After the shot the ball has rolled and stopped, and 30 frames later the tree is
            // opaque again.
            Assert.Equal("TreeOpaque", tree.sharedMaterial.name);
            AssertClean();
        });

        [Fact]
        public void A_see_through_layer_object_with_nothing_to_turn_see_through_is_passed_over() => Sandbox.Run(() =>
        {
            Game.Start();
            Steps.PlayLevel();
            var post = new GameObject("Post") { layer = LayerMask.NameToLayer("TransparentFX") };
            post.transform.position = new Vector3(0f, 1f, -3f);
            // The post has only a collider and no renderer, but it lies on the see-through layer
            // near the camera-to-ball line.
            post.AddComponent<BoxCollider>().size = new Vector3(1f, 8f, 1f);
            EngineLoop.Frames(30);
            // The tree still turns see-through, and AssertClean confirms the post raised no error.
            Assert.Equal("TreeSeeThrough", GameObject.Find("TreeMesh").GetComponent<Renderer>().sharedMaterial.name);
            AssertClean();
        });

        [Fact]
        public void Tracking_zone_hands_the_view_to_the_tracking_camera_and_back() => Sandbox.Run(() =>
        {
            Game.Start();
            Steps.PlayLevel();
            EngineLoop.Frames(10);
            Vector3 camPos = GameObject.Find("CamPos").transform.position;
            // The camera's distance from CamPos before the zone is the reference for the tracking
            // camera's approach.
            float far = (Cam.position - camPos).magnitude;

            Touch("TrackingZone");
            EngineLoop.Frames(120);
            Assert.IsType<TrackingCamController>(CamControllerBase.ActiveController);
            // The tracking camera comes more than 1 m closer to CamPos while keeping the ball
            // centred.
            Assert.True((Cam.position - camPos).magnitude < far - 1f);
            Assert.InRange(Vector3.Angle(Cam.forward, Ball - Cam.position), 0f, 1f);

            Touch("TrackingZone", ContactPhase.Exit);
            // Leaving the zone hands the view back to the follow camera with no frame stepped.
            Assert.Equal(CamControllerBase.ActiveController, DirCamController.Instance);
            AssertClean();
        });

        [Fact]
        public void The_observe_panel_switches_between_the_players_balls() => Sandbox.Run(() =>
        {
            Game.Start();
            // Online play of a campaign level, as SelectedLevelPanel starts it in the online campaign, with Bob in the room.
            ManagerBase<MatchSetupManager>.Instance.JoinOnlineCampaignRoom("Level1", false, null, ok => ManagerBase<MatchManager>.Instance.StartMatch("Level1"));
            Steps.FramesUntil(() => ControlSchemeWindow.Instance.IsOpened);
            // The control-scheme window opens when the match starts and is closed back before Bob
            // joins.
            Game.Call("ControlSchemeWindow.OpenPrevWindow");
            PhotonCloud.Member bob = PhotonCloud.JoinRoom(PhotonNetwork.room.Name, "Bob", Friends.Client());
            // Bob's ball is spawned as a networked object, so the observe list holds two balls.
            bob.Instantiate("SkinClassic", new Vector3(3f, 0.5f, 5f), Quaternion.identity);
            EngineLoop.Frames(5);

            Touch("ObserveZone");
            EngineLoop.Frames(10);
            BallSkinTransform first = IdleObserveCamController.Instance.Target;
            Game.Call("ObservePanel.ChangeObserveTarget", "true");
            EngineLoop.Frames(2);

            BallSkinTransform second = IdleObserveCamController.Instance.Target;
            Assert.NotEqual(first, second);
            // The two targets belong to Bob and the local player, in either order.
            Assert.Equal(new[] { "Bob", PhotonNetwork.player.NickName }.OrderBy(n => n), new[] { first.photonView.owner.NickName, second.photonView.owner.NickName }.OrderBy(n => n));
            // The player counter shows a total of 2.
            Assert.Contains(Game.Show(), line => line.Contains("playerNumberText: ") && line.EndsWith("/2"));
            AssertClean();
        });

        [Fact]
        public void Observe_zones_show_the_player_from_the_observe_poses_and_orbit_avoiding_obstacles() => Sandbox.Run(() =>
        {
            Game.Start();
            Steps.PlayLevel();
            Touch("ObserveZone");
            EngineLoop.Frames(60);
            Assert.Equal(CamControllerBase.ActiveController, IdleObserveCamController.Instance);
            BallSkinTransform skin = IdleObserveCamController.Instance.Target;
            Assert.NotNull(skin);
            Assert.InRange(Vector3.Angle(Cam.forward, skin.transform.position - Cam.position), 0f, 2f);
            Game.Call("ObservePanel.ChangeObserveTarget", "true");
            // With one player in the level, switching keeps the same target, and the counter reads
            // 1/1.
            Assert.Equal(skin, IdleObserveCamController.Instance.Target);
            Assert.Contains(Game.Show(), line => line.EndsWith("playerNumberText: 1/1"));
            Touch("ObserveZone", ContactPhase.Exit);

            Touch("OrbitZone");
            Assert.Equal(CamControllerBase.ActiveController, MovableObserveCamController.Instance);
            // The orbit zone takes over the view and keeps the observed ball from the observe
            // zone.
            Assert.Equal(skin, MovableObserveCamController.Instance.Target);
            Assert.False(MovableObserveCamController.Instance.avoidObstacleEnabled);
            Touch("OrbitObstacles");
            // Obstacle avoidance is on only while the ball is inside OrbitObstacles, and leaving
            // that zone turns it off.
            Assert.True(MovableObserveCamController.Instance.avoidObstacleEnabled);
            Touch("OrbitObstacles", ContactPhase.Exit);
            Assert.False(MovableObserveCamController.Instance.avoidObstacleEnabled);
            AssertClean();
        });

        [Fact]
        public void Orbit_camera_blocked_on_the_left_of_the_ball_swings_to_the_free_right() => Sandbox.Run(() =>
        {
            Game.Start();
            Steps.PlayLevel();
            Touch("OrbitZone");
            Touch("OrbitObstacles");
            // The orbit controller takes its own point for the camera's; an obstacle holds it, left of and behind the ball.
            Vector3 blocked = MovableObserveCamController.Instance.transform.position;
            // A 2 m cube on the CamObstacle layer fills the point the orbit camera would take.
            var rock = new GameObject("Rock") { layer = LayerMask.NameToLayer("CamObstacle") };
            rock.transform.position = blocked;
            rock.AddComponent<BoxCollider>().size = new Vector3(2f, 2f, 2f);
            // The ball is moved 4 m right and 12 m forward of the blocked point, which leaves that
            // point to its left and behind it.
            BallSpawner.Ball.transform.position = blocked + new Vector3(4f, 0.5f, 12f);
            EngineLoop.Frames(30);
            // The camera ends up more than 1 m to the right of the ball.
            Assert.True(Cam.position.x > Ball.x + 1f);
            AssertClean();
        });

        [Fact]
        public void Idle_observe_camera_runs_in_a_level_without_observe_poses() => Sandbox.Run(() =>
        {
            Game.Start();
            // Runs for every loaded scene, and the null-conditional skips scenes that have no
            // ObserveCamPoses.
            SceneManager.sceneLoaded += (scene, mode) => GameObject.FindWithTag("ObserveCamPoses")?.SetActive(false);
            Steps.PlayLevel();

            Touch("ObserveZone");
            EngineLoop.Frames(10);

            Assert.Equal(CamControllerBase.ActiveController, IdleObserveCamController.Instance);
            AssertClean();
        });

        [Fact]
        public void Level_4_flies_over_the_course_once_the_first_checkpoint_is_reached() => Sandbox.Run(() =>
        {
            Game.Start();
            // Unlocking all levels lets level 4 be played directly.
            ManagerBase<DebugManager>.Instance.CurParams.unlockAllLevels = true;
            Steps.PlayLevel(4);
            var flight = Object.FindObjectOfType<DemoFlightCamera>();
            Camera lens = flight.GetComponentInChildren<Camera>(true);
            // The flight camera's own lens is off until the flight takes the view.
            Assert.False(lens.enabled);

            Touch("CheckpointHole");
            Steps.FramesUntil(() => CamControllerBase.ActiveController == flight, 300);
            Assert.True(lens.enabled);
            Vector3 start = flight.transform.position;
            EngineLoop.Frames(60);
            // The flight moves more than 3 m in 60 frames.
            Assert.True((flight.transform.position - start).magnitude > 3f);

            Steps.FramesUntil(() => CamControllerBase.ActiveController == DirCamController.Instance, 600);
            Assert.False(lens.enabled);
            // When the view returns to the follow camera, the flight has ended within 0.5 m of (0,
            // 6, 26), and NeedDemoFlight is false so it will not run again.
            Assert.InRange((flight.transform.position - new Vector3(0f, 6f, 26f)).magnitude, 0f, 0.5f);
            Assert.False(flight.NeedDemoFlight());
            AssertClean();
        });

        [Fact]
        public void Level_4_flight_whose_table_starts_past_the_path_start_still_flies_to_its_end() => Sandbox.Run(() =>
        {
            Game.Start();
            ManagerBase<DebugManager>.Instance.CurParams.unlockAllLevels = true;
            SceneManager.sceneLoaded += (scene, mode) =>
            {
                var table = Object.FindObjectOfType<DemoFlightParams>();
                if (table != null)
                {
                    // Removing the first distanceLerps entry makes the table begin past the path's
                    // start. The flight must still end at the same point.
                    Field<System.Collections.IList>(table, "distanceLerps").RemoveAt(0);
                }
            };
            Steps.PlayLevel(4);
            var flight = Object.FindObjectOfType<DemoFlightCamera>();

            Touch("CheckpointHole");
            Steps.FramesUntil(() => CamControllerBase.ActiveController == flight, 300);
            Steps.FramesUntil(() => CamControllerBase.ActiveController == DirCamController.Instance, 600);
            Assert.InRange((flight.transform.position - new Vector3(0f, 6f, 26f)).magnitude, 0f, 0.5f);
            AssertClean();
        });

        [Fact]
        public void Level_camera_takes_its_level_settings_and_the_field_of_view() => Sandbox.Run(() =>
        {
            Game.Start();
            Steps.PlayLevel();
            Camera camera = Cam.GetComponent<Camera>();
            Assert.Equal(CameraClearFlags.SolidColor, camera.clearFlags);
            // The clear flags and background colour come from the level's settings.
            Assert.Equal(new Color(0.1f, 0.1f, 0.2f), camera.backgroundColor);
            Assert.Equal(ManagerBase<SettingsManager>.Instance.curFieldOfView, camera.fieldOfView);

            Game.Set("FieldOfViewPanel.slider", "75");
            // Setting the slider alone does not change the camera; SetSlider applies the 75° field
            // of view.
            Game.Call("FieldOfViewPanel.SetSlider");

            Assert.Equal(75f, camera.fieldOfView);
            AssertClean();
        });

        /// <summary>How far the point is from the curve, sampled finely.</summary>
        static float OffCurve(BezierCurve curve, Vector3 point)
        {
            float best = float.MaxValue;
            // 2001 samples at t = i / 2000 cover both ends of the curve in steps of 0.0005, and
            // the smallest distance among them is returned.
            for (int i = 0; i <= 2000; i++)
            {
                best = Mathf.Min(best, (curve.GetPointAt(i / 2000f) - point).magnitude);
            }
            return best;
        }

        [Fact]
        public void Menu_camera_drifts_along_its_path_and_moves_onto_the_skin_view() => Sandbox.Run(() =>
        {
            Game.Start();
            Transform cam = Object.FindObjectOfType<MenuCamera>().transform;
            Vector3 start = cam.position;
            EngineLoop.Frames(120);
            // In 120 frames the camera moves more than 0.1 m yet stays within 0.005 of MenuPath.
            Assert.True((cam.position - start).magnitude > 0.1f);
            Assert.InRange(OffCurve(GameObject.Find("MenuPath").GetComponent<BezierCurve>(), cam.position), 0f, 0.005f);

            Game.Call("MenuCamera.MoveToPos", "DronesBrowse");
            EngineLoop.Frames(120);

            // Arrived exactly on the skin view, the camera drifts along the workshop path from there.
            Assert.InRange(OffCurve(GameObject.Find("WorkshopPath").GetComponent<BezierCurve>(), cam.position), 0f, 0.005f);
            // The lower bound of 0.01 shows the camera has already drifted off CamPosSkin along
            // the workshop path.
            Assert.InRange((cam.position - GameObject.Find("CamPosSkin").transform.position).magnitude, 0.01f, 0.5f);
            AssertClean();
        });

        [Fact]
        public void Menu_ball_rolls_and_stops_at_the_end_of_its_path() => Sandbox.Run(() =>
        {
            Game.Start();
            var ball = Object.FindObjectOfType<MenuBallMovement>();
            BezierCurve curve = GameObject.Find("MenuBallPath").GetComponent<BezierCurve>();
            Quaternion rotation = ball.transform.rotation;
            Game.Call("MenuBallMovement.StartMove");
            // The ball must cross the band -0.5 < x < 0.5 within 300 frames, and its changed
            // rotation shows it rolled there.
            Steps.FramesUntil(() => ball.transform.position.x > -0.5f && ball.transform.position.x < 0.5f, 300);
            Assert.NotEqual(rotation, ball.transform.rotation);

            bool stopped = false;
            // StopMove takes a callback that runs once the ball has stopped.
            ball.StopMove(() => stopped = true);
            Steps.FramesUntil(() => stopped, 300);

            // The ball ends exactly at the curve's end point and has not moved 30 frames later.
            Assert.Equal(curve.GetPointAt(1f), ball.transform.position);
            Vector3 there = ball.transform.position;
            EngineLoop.Frames(30);
            Assert.Equal(there, ball.transform.position);
            AssertClean();
        });

        [Fact]
        public void Menu_skybox_turns() => Sandbox.Run(() =>
        {
            Game.Start();
            EngineLoop.Frames(30);
            float angle = RenderSettings.skybox.GetFloat("_Rotation");
            EngineLoop.Frames(60);
            // The skybox's _Rotation grows by about 1, between 0.9 and 1.1, over 60 frames.
            Assert.InRange(RenderSettings.skybox.GetFloat("_Rotation") - angle, 0.9f, 1.1f);
        });
    }
}
