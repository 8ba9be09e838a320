/*
 * Drives a level through the host and checks how the level's objects act on the ball. These
 * objects include moving traps and platforms kept on network time, merged colliders, surfaces,
 * triggers, resets, the ghost replay and the screenshot freeze. Contacts are injected with
 * `Touch`, which reports a physics contact and then waits two frames for the fixed step to deliver
 * it. Shots go through `Shoot`, which turns the aim and presses the shoot button. Private route
 * and timer state is read through `Field` by reflection. Most tests end with `AssertClean`, which
 * requires that the engine logged no errors during the run.
 */
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Issue "Level objects, cameras, ghost replay and the menu scene's motion": the level's traps, platforms,
    /// surfaces and triggers, the ball's resets, the ghost replay and the screenshot freeze.</summary>
    public class LevelObjectsTests
    {
        /// <summary>
        /// Read fresh on each use, so it follows whichever ball the spawner currently holds.
        /// </summary>
        static BallMovement Movement => BallSpawner.Ball.GetComponent<BallMovement>();

        /// <summary>Turns the aim to the yaw (degrees, 0 along +z, 90 along +x) and shoots with the power (0..1), as the
        /// touch panel and the shoot button do.</summary>
        internal static void Shoot(float power, float yaw)
        {
            // The touch delta is the current aim angle minus the target yaw. For example, an aim
            // at 30 degrees and a yaw of 90 give a drag of -60 on x.
            Telranex.Input.FireTouchRotateBall(new Vector2(BallSpawner.Ball.GetComponent<BallAimer>().AimRotateAngle - yaw, 0f));
            // Invariant culture keeps the decimal point, so 0.3 is passed as "0.3" whatever the
            // machine's locale.
            Game.Call("ShootButton.SetPower", power.ToString(System.Globalization.CultureInfo.InvariantCulture));
            Game.Call("ShootButton.Shoot");
            // Waits at most 10 frames for the ball to report Moving after the shot.
            Steps.FramesUntil(() => Movement.CurMovementState == BallMovement.MovementState.Moving, 10);
        }

        internal static void UntilStopped() => Steps.FramesUntil(() => Movement.CurMovementState == BallMovement.MovementState.Stopped);

        /// <summary>The engine reports a contact between the ball and the named object, delivered in the next fixed step
        /// (within two frames).</summary>
        internal static void Touch(string name, ContactPhase phase = ContactPhase.Enter)
        {
            // The name may be a path such as "StartHole/CPTrigger". Both objects must carry
            // colliders.
            Physics.ReportContact(BallSpawner.Ball.GetComponent<Collider>(), GameObject.Find(name).GetComponent<Collider>(), phase);
            EngineLoop.Frames(2);
        }

        /// <summary>
        /// Any error the engine logged during the test fails it here, even when every earlier
        /// assertion passed.
        /// </summary>
        internal static void AssertClean() => Assert.Empty(EngineLoop.Errors);

        /// <summary>A private field's value, for the state the player sees only as motion (a route, a clock).</summary>
        internal static T Field<T>(object target, string name) =>
            (T)target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(target);

        [Fact]
        public void Laser_on_a_moving_block_blows_the_ball_up_and_back_to_its_saved_position() => Sandbox.Run(() =>
        {
            Game.Start();
            Steps.PlayLevel();
            var trap = Object.FindObjectOfType<BlockTrap>();
            Transform block = trap.GetComponentInChildren<BlockTrapTransform>().transform;
            // A zero-power shot that then stops gives the reseter a saved position to return to.
            Shoot(0f, 0f);
            UntilStopped();
            Vector3 saved = BallSpawner.Ball.transform.position;
            Shoot(0.2f, 90f);
            BallLaserBeh laser = BallSpawner.Ball.GetComponent<BallLaserBeh>();
            // The bounds start inverted (9 against -9), so the first frame sets both to the
            // block's real z.
            float minZ = 9f, maxZ = -9f;
            // Runs up to 1200 frames, or until the laser blow starts.
            for (int i = 0; i < 1200 && !laser.IsLaserBlowProcessing; i++)
            {
                EngineLoop.Frame();
                minZ = Mathf.Min(minZ, block.position.z);
                maxZ = Mathf.Max(maxZ, block.position.z);
                // Every frame the block must sit within 0.2 of the route's position for the
                // current network time.
                Assert.True((block.localPosition - trap.routeSolver.GetLocalPositionByTime(NetworkTimer.Instance.GetTime())).magnitude < 0.2f);
            }
            Assert.True(laser.IsLaserBlowProcessing);
            // The block must have travelled more than 0.5 on z, proving it moved and was not
            // caught standing still.
            Assert.True(maxZ - minZ > 0.5f);
            EngineLoop.Frames(5);
            // Five frames after the blow the ball is already above its saved height.
            Assert.True(BallSpawner.Ball.transform.position.y > saved.y);

            Steps.FramesUntil(() => !laser.IsLaserBlowProcessing);
            UntilStopped();
            // Once the blow is over and the ball stops, it is back exactly at the saved position
            // and on the Ball layer again.
            Assert.Equal(saved, BallSpawner.Ball.transform.position);
            Assert.Equal(LayerMask.NameToLayer("Ball"), BallSpawner.Ball.layer);
            AssertClean();
        });

        [Fact]
        public void Ball_rides_a_flying_platform_that_moves_on_network_time_and_leaves_it() => Sandbox.Run(() =>
        {
            Game.Start();
            Steps.PlayLevel();
            var platform = Object.FindObjectOfType<FlyingPlatform>();
            var route = Field<Telranex.RouteSolver>(platform, "routeSolver");
            Vector3 start = platform.transform.position;
            // Placed 0.6 above the platform's start before the contact is reported.
            BallSpawner.Ball.transform.position = start + Vector3.up * 0.6f;

            Touch("FlyingPlatform");
            // The ball's offset from the platform at the moment it lands, which riding must
            // preserve.
            Vector3 onPlatform = BallSpawner.Ball.transform.position - platform.transform.position;
            EngineLoop.Frames(60);

            // Riding makes the platform the ball's parent, so after 60 frames the platform has
            // moved over 0.5 and the offset is kept within 0.01.
            Assert.Equal(platform.transform, BallSpawner.Ball.transform.parent);
            Assert.True((platform.transform.position - start).magnitude > 0.5f);
            Assert.True((BallSpawner.Ball.transform.position - platform.transform.position - onPlatform).magnitude < 0.01f);
            Assert.True((platform.transform.localPosition - route.GetLocalPositionByTime(NetworkTimer.Instance.GetTime())).magnitude < 0.05f);
            Touch("FlyingPlatform", ContactPhase.Exit);
            // Leaving the platform detaches the ball back to the scene root.
            Assert.Null(BallSpawner.Ball.transform.parent);
            AssertClean();
        });

        [Fact]
        public void Flying_platform_slowed_by_the_time_scale_is_put_back_on_network_time() => Sandbox.Run(() =>
        {
            Game.Start();
            Steps.PlayLevel();
            var platform = Object.FindObjectOfType<FlyingPlatform>();
            // Halving the time scale makes the platform's own timer drift from network time.
            TimeScaleSetting.ChangeTimeScale(0.5f);
            bool resynced = false;
            for (int i = 0; i < 800 && !resynced; i++)
            {
                EngineLoop.Frame();
                // The first 120 frames are skipped, so the timer's initial agreement with network
                // time does not count as a resync.
                resynced = i > 120 && System.Math.Abs(Field<double>(platform, "timer") - NetworkTimer.Instance.GetTime()) < 0.05;
            }
            // Always fast, so only the forced resync after syncTimeLimit (5 s of its steps) can catch it up.
            Assert.True(resynced);
        });

        [Fact]
        public void Flying_platform_due_for_a_resync_while_moving_waits_for_its_stop() => Sandbox.Run(() =>
        {
            Game.Start();
            // Moves of 3 s between stops of 1 s: a resync due in a move waits less than syncTimeLimit for the stop.
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) =>
            {
                // The handler runs on each scene load. Scenes without a flying platform are left
                // alone.
                var flying = Object.FindObjectOfType<FlyingPlatform>();
                if (flying != null)
                {
                    // Speed 2 and a wait of 1 on every waypoint give the route the short stops the
                    // resync has to wait for.
                    Field<System.Collections.Generic.List<Telranex.Waypoint>>(flying, "waypoints").ForEach(w => { w.moveSpeed = 2f; w.waitTime = 1f; });
                }
            };
            Steps.PlayLevel();
            var platform = Object.FindObjectOfType<FlyingPlatform>();
            var route = Field<Telranex.RouteSolver>(platform, "routeSolver");
            // A change of this field marks a new sync. Exact equality with the last value means no
            // sync happened this frame.
            double due = Field<double>(platform, "syncTimer");
            int syncs = 0;
            for (int i = 0; i < 1500; i++)
            {
                EngineLoop.Frame();
                if (Field<double>(platform, "syncTimer") == due) continue;
                due = Field<double>(platform, "syncTimer");
                syncs++;
                // The sync is scheduled syncTime after the local time it was made at.
                Assert.Equal(0f, route.GetSpeedByTime(due - platform.syncTime).magnitude);
            }
            // The platform must sync at least twice, and each of those syncs must fall on a stop.
            Assert.True(syncs >= 2);
        });

        [Fact]
        public void Route_speed_is_the_rate_of_its_position_on_the_ramps_too() => Sandbox.Run(() =>
        {
            Game.Start();
            // The route is built by hand on empty objects, so it is tested without any level.
            var user = new GameObject("User");
            var a = new GameObject("A");
            var b = new GameObject("B");
            // B lies 6 along z from A, which sits at the origin.
            b.transform.position = new Vector3(0f, 0f, 6f);
            var route = new Telranex.RouteSolver(user.transform, new System.Collections.Generic.List<Telranex.IWaypoint>
            {
                new Telranex.Waypoint { gameObject = a, moveSpeed = 2f, waitTime = 1f },
                new Telranex.Waypoint { gameObject = b, moveSpeed = 2f, waitTime = 1f }
            }, 1f);

            foreach (double t in new[] { 1.5, 2.5, 4.5, 5.5, 8.5, 10.5 })
            {
                // Central difference over plus and minus 0.001 s, divided by 0.002, estimates the
                // true rate of change of position.
                Vector3 rate = (route.GetLocalPositionByTime(t + 0.001) - route.GetLocalPositionByTime(t - 0.001)) / 0.002f;
                // Speed and the estimated rate must agree within 0.01 at every sampled time. On
                // failure the message prints both values.
                Assert.True((route.GetSpeedByTime(t) - rate).magnitude < 0.01f, $"at {t}: {route.GetSpeedByTime(t)} against {rate}");
            }
        });

        [Fact]
        public void Prison_trap_drops_on_network_time_and_its_merged_bars_rest_off_at_the_bottom() => Sandbox.Run(() =>
        {
            Game.Start();
            Steps.PlayLevel();
            var trap = Object.FindObjectOfType<PrisonTrap>();
            // Passing `true` includes inactive children, because the bars are switched off at
            // times.
            var bars = trap.GetComponentInChildren<Telranex.ColliderCombiner>(true);
            // One frame lets the combiner build its merged collider before it is looked up.
            EngineLoop.Frame();
            MeshCollider merged = bars.GetComponentInChildren<MeshCollider>(true);
            Assert.Equal(LayerMask.NameToLayer("PrisonTrap"), merged.gameObject.layer);
            Assert.True(merged.GetComponent<Rigidbody>().isKinematic);
            // No piece still tagged as a bar remains, so only the merged collider blocks the ball.
            Assert.Empty(GameObject.FindGameObjectsWithTag("PrisonTrapBar"));

            var route = Field<Telranex.RouteSolver>(trap, "routeSolver");
            bool sawBottomOff = false, sawTopOn = false;
            for (int i = 0; i < 600; i++)
            {
                EngineLoop.Frame();
                float y = trap.transform.position.y;
                // Over 600 frames the trap stays between heights 1 and 3 and follows its route on
                // network time within 0.05.
                Assert.InRange(y, 0.99f, 3.01f);
                Assert.True((trap.transform.localPosition - route.GetLocalPositionByTime(NetworkTimer.Instance.GetTime())).magnitude < 0.05f);
                sawBottomOff |= y < 1.01f && !bars.gameObject.activeSelf;
                sawTopOn |= y > 2.99f && bars.gameObject.activeSelf;
            }
            // Within the run the bars must be seen off at the bottom and on at the top.
            Assert.True(sawBottomOff && sawTopOn);
            AssertClean();
        });

        [Fact]
        public void Side_border_pieces_are_merged_into_one_border_collider() => Sandbox.Run(() =>
        {
            Game.Start();
            Steps.PlayLevel();

            // No tagged piece remains once the level is loaded. One Border object on the Collider
            // layer takes their place.
            Assert.Empty(GameObject.FindGameObjectsWithTag("BorderPart"));
            GameObject border = GameObject.FindWithTag("Border");
            Assert.Equal(LayerMask.NameToLayer("Collider"), border.layer);
            // A ray cast leftward from x = 0 at z = 10 must hit the merged border, and at x =
            // -14.5.
            Assert.True(Physics.Raycast(new Vector3(0f, 0.5f, 10f), Vector3.left, out RaycastHit hit, 50f, LayerMask.GetMask("Collider")));
            Assert.Equal(border, hit.collider.gameObject);
            Assert.Equal(-14.5f, hit.point.x, 3);
            // Merging the border must leave the flying platforms and the prison trap active.
            Assert.True(GameObject.Find("FlyingPlatforms").activeSelf && GameObject.Find("PrisonTrap").activeSelf);
        });

        [Fact]
        public void Ice_zone_pad_speed_limiter_and_repulse_wall_act_on_the_ball() => Sandbox.Run(() =>
        {
            Game.Start();
            Steps.PlayLevel();
            Collider floor = GameObject.Find("Floor").GetComponent<Collider>();
            PhysicMaterial grass = floor.sharedMaterial, ice = GameObject.Find("IceZone").GetComponent<Collider>().sharedMaterial;
            var changer = BallSpawner.Ball.GetComponent<BallPhysicMatChanger>();
            Touch("IceZone");
            // Inside the ice zone the floor and the ball's material changer both take the ice
            // material. Leaving restores grass on the floor and clears the changer.
            Assert.Equal(ice, floor.sharedMaterial);
            Assert.Equal(ice, changer.CurPhysicMaterial);
            Touch("IceZone", ContactPhase.Exit);
            Assert.Equal(grass, floor.sharedMaterial);
            Assert.Null(changer.CurPhysicMaterial);

            Renderer pad = GameObject.Find("PadMesh").GetComponent<Renderer>();
            Touch("Pad");
            // A hit switches the pad's mesh to PadHit, and within 125 frames it is back to
            // PadMain.
            Assert.Equal("PadHit", pad.sharedMaterial.name);
            EngineLoop.Frames(125);
            Assert.Equal("PadMain", pad.sharedMaterial.name);

            Rigidbody body = BallSpawner.Ball.GetComponent<Rigidbody>();
            body.velocity = new Vector3(1f, 6f, 0f);
            Touch("SpeedLimiter", ContactPhase.Stay);
            // An upward speed of 6 is cut to between 0.9 and 1, while a downward speed of 6 is
            // left above 5 in magnitude.
            Assert.InRange(body.velocity.y, 0.9f, 1f);
            body.velocity = new Vector3(0f, -6f, 0f);
            Touch("SpeedLimiter", ContactPhase.Stay);
            Assert.True(body.velocity.y < -5f);

            BallSpawner.Ball.transform.position = new Vector3(-5f, 1f, 19f);
            body.velocity = new Vector3(-4f, 0f, 0f);
            // Two frames let the placed ball and its leftward velocity settle before the wall is
            // touched.
            EngineLoop.Frames(2);
            Vector3 before = BallSpawner.Ball.transform.position;
            Touch("RepulseWall");
            // The wall reverses the ball's x velocity and pushes it right of where it was.
            Assert.True(body.velocity.x > 0f);
            Assert.True(BallSpawner.Ball.transform.position.x > before.x);
            AssertClean();
        });

        [Fact]
        public void Unsafe_zone_keeps_no_reset_position_and_the_enable_zone_shows_its_bridge() => Sandbox.Run(() =>
        {
            Game.Start();
            Steps.PlayLevel();
            BallReseter reseter = BallSpawner.Ball.GetComponent<BallReseter>();
            Shoot(0f, 0f);
            UntilStopped();
            Touch("UnsafeZone");
            Shoot(0f, 0f);
            // A shot fired while inside the unsafe zone must leave no enabled reset position.
            Assert.DoesNotContain(reseter.resetPositions, p => p.IsEnabled);
            UntilStopped();
            Touch("UnsafeZone", ContactPhase.Exit);
            Shoot(0f, 0f);
            // Once the ball has left the zone, the next shot keeps exactly one enabled reset
            // position.
            Assert.Single(reseter.resetPositions, p => p.IsEnabled);

            // The first switched object of the enable trigger, which is hidden until the ball
            // enters.
            GameObject bridge = Field<System.Collections.Generic.List<GameObject>>(GameObject.Find("EnableZone").GetComponent<EnableTrigger>(), "switchGameObjects")[0];
            Assert.False(bridge.activeSelf);
            Touch("EnableZone");
            Assert.True(bridge.activeSelf);
            Touch("EnableZone", ContactPhase.Exit);
            Assert.False(bridge.activeSelf);
            AssertClean();
        });

        [Fact]
        public void Gate_opens_once_its_control_point_is_saved() => Sandbox.Run(() =>
        {
            Game.Start();
            Steps.PlayLevel();
            Assert.True(GameObject.Find("OneLeft").activeSelf && GameObject.Find("GateLaser").activeSelf);

            // Saving the control point removes the gate's laser and its OneLeft marker within five
            // frames, and switches Tower1 to its off material.
            Touch("CheckpointHole");
            EngineLoop.Frames(5);

            Assert.Null(GameObject.Find("GateLaser"));
            Assert.Null(GameObject.Find("OneLeft"));
            Assert.Equal("GateTowerOff", GameObject.Find("Tower1").GetComponent<Renderer>().sharedMaterial.name);
            AssertClean();
        });

        [Fact]
        public void Ball_out_of_bounds_and_the_reset_button_go_back_to_the_previous_safe_position() => Sandbox.Run(() =>
        {
            Game.Start();
            Steps.PlayLevel();
            Shoot(0f, 0f);
            UntilStopped();
            Vector3 safe = BallSpawner.Ball.transform.position;
            Shoot(0.3f, 0f);
            // Twenty frames put the ball in flight before it is reported out of bounds.
            EngineLoop.Frames(20);
            Touch("OutOfBounds");
            Assert.True(BallSpawner.Ball.GetComponent<BallReseter>().IsBallOut);
            // The reset must finish within 120 frames, leaving the ball exactly at the last
            // stopped position.
            Steps.FramesUntil(() => !BallSpawner.Ball.GetComponent<BallReseter>().IsBallOut, 120);
            Assert.Equal(safe, BallSpawner.Ball.transform.position);

            UntilStopped();
            Shoot(0.3f, 0f);
            EngineLoop.Frames(20);
            // The button resets at once, with no frames stepped between the call and the check.
            Game.Call("ResetToPosButton.ResetToPos");
            Assert.Equal(safe, BallSpawner.Ball.transform.position);
            AssertClean();
        });

        [Fact]
        public void Debug_teleport_puts_the_ball_stopped_on_the_chosen_hole() => Sandbox.Run(() =>
        {
            Game.Start();
            Steps.PlayLevel();
            Shoot(0.5f, 90f);
            EngineLoop.Frames(10);

            // Hole "2" puts the ball at (0, 1, 15) with zero velocity, even though it was still
            // moving from the shot.
            Game.Call("TeleportButton.Teleport", "2");
            EngineLoop.Frames(2);

            Assert.Equal(new Vector3(0f, 1f, 15f), BallSpawner.Ball.transform.position);
            Assert.Equal(Vector3.zero, BallSpawner.Ball.GetComponent<Rigidbody>().velocity);
            AssertClean();
        });

        [Fact]
        public void A_used_checkpoint_closes_once_the_ball_leaves_its_trigger() => Sandbox.Run(() =>
        {
            Game.Start();
            Steps.PlayLevel();
            Shoot(0.3f, 0f);
            // Only the exit from the start hole's trigger, after a shot, closes the checkpoint.
            Touch("StartHole/CPTrigger", ContactPhase.Exit);

            Assert.True(GameObject.Find("StartHole").GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("CloseCP"));
            AssertClean();
        });

        [Fact]
        public void The_floor_sounds_by_the_impulse_at_the_pitch_of_the_time_scale() => Sandbox.Run(() =>
        {
            Game.Start();
            Steps.PlayLevel();
            Game.Call("PauseMenuWindow.Open");
            Game.Call("SettingsButton.OpenSettings");
            EngineLoop.Frame();
            // The time scale is set to 0.5 through the settings slider, which the floor's pitch
            // must then follow.
            Game.Set("TimeScaleSlider.slider", "0.5");
            Game.Call("SettingsWindow.OpenPrevWindow");
            Game.Call("GameWindow.Open");
            Shoot(0.3f, 0f);
            Touch("Floor");

            AudioSource floor = GameObject.Find("Floor").GetComponent<AudioSource>();
            Assert.Equal(0.5f, floor.pitch);
            // Volume is 0.8 times the ball's speed over 100. For example, a speed of 25 gives a
            // volume of 0.2.
            Assert.Equal(0.8f * Movement.CurSpeed / 100f, floor.LastOneShotVolume, 3);
            AssertClean();
        });

        class SkinPart : MonoBehaviour, IFreezableSkinPart
        {
            public bool frozen;

            public void SwitchFreezeState(bool isFreezed) => frozen = isFreezed;
        }

        /// <summary>
        /// Attaches a part to the ball's skin with a network view of the given id.
        /// </summary>
        static SkinPart Part(int viewId)
        {
            var go = new GameObject("Part" + viewId);
            go.transform.SetParent(BallSpawner.BallSkin.transform);
            go.AddComponent<PhotonView>().viewID = viewId;
            return go.AddComponent<SkinPart>();
        }

        [Fact]
        public void Screenshot_freeze_by_key_holds_the_ball_unshot_and_unfreeze_by_button_switches_only_this_players_skin() => Sandbox.Run(() =>
        {
            Game.Start();
            Steps.PlayLevel();
            Shoot(0f, 0f);
            UntilStopped();
            // Only the part whose view id is built from the local player's id is expected to
            // follow this player's freeze.
            SkinPart mine = Part(PhotonNetwork.player.ID * 1000 + 900), others = Part(2900);
            Rigidbody body = BallSpawner.Ball.GetComponent<Rigidbody>();

            // Space freezes the ball. All rigidbody constraints are set and the player's network
            // properties gain the freeze key.
            Input.Tap(KeyCode.Space);
            EngineLoop.Frames(5);
            Assert.True(Movement.IsBallFreezed);
            Assert.Equal(RigidbodyConstraints.FreezeAll, body.constraints);
            Assert.True(PhotonNetwork.player.CustomProperties.ContainsKey("IS_DRONE_FREEZED"));
            Assert.True(mine.frozen);
            Assert.False(others.frozen);
            // A frozen ball is not shot: the shoot button is off and a click does nothing.
            int hits = LevelRestarter.Instance.HitsLeft;
            // While the ball is frozen, a click uses no hit and gives the ball no velocity.
            Input.Tap(KeyCode.Mouse0);
            EngineLoop.Frames(10);
            Assert.False(Game.Find("ShootButton").GetComponent<UnityEngine.UI.Button>().interactable);
            Assert.Equal((hits, Vector3.zero), (LevelRestarter.Instance.HitsLeft, body.velocity));

            // The freeze button undoes every part of the key's freeze, and the next shot uses
            // exactly one hit.
            Game.Call("FreezeButton.Freeze");
            EngineLoop.Frames(5);
            Assert.False(Movement.IsBallFreezed);
            Assert.Equal(RigidbodyConstraints.None, body.constraints);
            Assert.False(PhotonNetwork.player.CustomProperties.ContainsKey("IS_DRONE_FREEZED"));
            Assert.False(mine.frozen);
            Shoot(0.3f, 0f);
            Assert.Equal(hits - 1, LevelRestarter.Instance.HitsLeft);
            AssertClean();
        });

        /// <summary>
        /// The record is named after Level1 and lives under the sandbox's data path.
        /// </summary>
        static string RecordFile => System.IO.Path.Combine(Application.persistentDataPath, "Level1SessionRecord");

        // The run is written when the game quits; the finish writes it too, once the finish flow reaches the recorder
        // (GameProgressManager's handler of the finish stops in WorkshopWindow on this branch).
        [Fact]
        public void A_run_is_written_and_played_back_as_a_ghost_next_time()
        {
            // Both runs share one data path, so the second run finds the record the first one
            // wrote.
            var data = Sandbox.NewDataPath();
            Sandbox.Run(() =>
            {
                Game.Start();
                Steps.PlayLevel();
                Shoot(0.3f, 0f);
                EngineLoop.Frames(90);
                Physics.ReportContact(BallSpawner.Ball.GetComponent<Collider>(), GolfHole.FinishHole.GetComponent<Collider>(), ContactPhase.Enter);
                // Waits until the record file exists after the ball is reported in the finish
                // hole.
                Steps.FramesUntil(() => System.IO.File.Exists(RecordFile));
            }, data);
            Sandbox.Run(() =>
            {
                Game.Start();
                Steps.PlayLevel();
                // The ghost is the first child of SessionPlayer and must be active at the level's
                // start.
                Transform ghost = GameObject.Find("SessionPlayer").transform.GetChild(0);
                Assert.True(ghost.gameObject.activeInHierarchy);
                Vector3 first = ghost.position;
                EngineLoop.Frames(30);
                // A shot at yaw 0 went along +z, so in 30 frames the ghost advances over 1 on z
                // and stays at x = 0.
                Assert.True(ghost.position.z > first.z + 1f);
                Assert.Equal(0f, ghost.position.x, 3);
                AssertClean();
            }, data);
        }

        [Fact]
        public void A_ball_that_never_moved_leaves_one_record() => Sandbox.Run(() =>
        {
            Game.Start();
            Steps.PlayLevel();
            EngineLoop.Frames(10);
            // Quitting writes the record even though the ball was never shot.
            EngineLoop.Quit();
            // The record's first four bytes, read as an Int32, must equal 1.
            Assert.Equal(1, System.BitConverter.ToInt32(System.IO.File.ReadAllBytes(RecordFile), 0));
        });
    }
}
