/*
 * Checks the workshop, the drone skins that follow the ball in a match, their network copies and
 * the premium tiers, all through the running game. The helpers repeat player steps: Buy and Equip
 * browse and buy in the workshop, SelectOwned equips a drone that is already owned, PlayOnline and
 * LeaveToMenu go into and out of a match, and Shoot and HitFloor make the ball move and land. The
 * product indices the tests pass are positions in the workshop's browse order, with the starting
 * drone at 0. Online tests use the Photon cloud double: Friend builds the properties of a second
 * player, and its members record every message they receive, so the tests can check what other
 * clients see.
 */
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Tests
{
    /// <summary>Issue "Skins, the workshop and premium": the workshop, the skins in a match, premium.</summary>
    public class SkinsTests
    {
        /// <summary>
        /// The workshop window is a singleton, so paths under it reach the same texts and buttons
        /// whether it is open or not.
        /// </summary>
        static WorkshopWindow Workshop => WorkshopWindow.Instance;

        /// <summary>
        /// Reads a text by its path under the workshop window, so tests check what the player is
        /// shown, not the manager's fields.
        /// </summary>
        static string Shown(string path) => Workshop.transform.Find(path).GetComponent<Text>().text;

        /// <summary>
        /// Each skin part keeps a static LocalInstance for this client's own ball, so tests reach
        /// the part without searching the scene.
        /// </summary>
        static T Local<T>() where T : SkinBase<T> => SkinBase<T>.LocalInstance;

        /// <summary>
        /// The menu ball shows the drone as an instantiated prefab, so its name carries the
        /// "(Clone)" suffix.
        /// </summary>
        static string MenuDrone => Object.FindObjectOfType<MenuBallSkinner>().GetComponentInChildren<BallSkinTransform>().name;

        /// <summary>In the workshop: browse forward to a product, pick a colour variant and buy it.</summary>
        static void Buy(int product, int variant = 0)
        {
            // Browsing starts from the product shown when the workshop opens, so product counts
            // forward from there; with the first product shown, a value of 1 reaches the scout.
            for (int i = 0; i < product; i++)
            {
                Game.Call("WorkshopWindow.BrowseOtherProduct", "true");
            }
            Game.Call("WorkshopWindow.OnPressColorPanelButton", variant.ToString());
            Game.Call("WorkshopWindow.BuyProduct");
        }

        /// <summary>Coins, then the workshop: every product up to this one bought with its shown button (so that enough are
        /// owned), the last equipped; back to the menu.</summary>
        static void Equip(int product)
        {
            // 100000 coins is enough for every product bought on the way.
            ManagerBase<MoneyManager>.Instance.ChangeCoins(100000);
            Game.Call("WorkshopWindow.Open");
            for (int i = 0; i < product; i++)
            {
                Game.Call("WorkshopWindow.BrowseOtherProduct", "true");
                // The buy button shows only while the product is not locked, so a product that
                // needs more owned drones fails here before buying.
                Assert.True(Workshop.transform.Find("buyProductButton").gameObject.activeSelf);
                Game.Call("WorkshopWindow.BuyProduct");
            }
            // The last product bought is the equipped one, and going back to the menu keeps it;
            // three frames let the menu ball reskin.
            Game.Call("WorkshopWindow.BackToMenu");
            EngineLoop.Frames(3);
        }

        /// <summary>In the workshop: browsing to an owned product equips it.</summary>
        static void SelectOwned(int product)
        {
            Game.Call("WorkshopWindow.Open");
            // Loops until the manager's index matches, so product must be an index that browsing
            // reaches.
            while (ManagerBase<WorkshopManager>.Instance.curDroneIndex != product)
            {
                Game.Call("WorkshopWindow.BrowseOtherProduct", "true");
            }
            Game.Call("WorkshopWindow.BackToMenu");
        }

        /// <summary>From a match back to the menu.</summary>
        static void LeaveToMenu()
        {
            Game.Call("MainMenuButton.OnPressMainMenu");
            // Waits until both the menu scene is active and the old ball is gone, so the next step
            // never finds the ball from the match.
            Steps.FramesUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Menu" && BallSpawner.Ball == null);
            EngineLoop.Frames(3);
        }

        /// <summary>An online campaign match of level 1, entered as the level panel does in the online mode.</summary>
        static void PlayOnline()
        {
            // The callback starts the match itself, as the level panel does in the online mode,
            // and the wait ends only once the match is playing and a ball exists.
            ManagerBase<MatchSetupManager>.Instance.JoinOnlineCampaignRoom("Level1", false, null, ok => ManagerBase<MatchManager>.Instance.StartMatch("Level1"));
            Steps.FramesUntil(() => ManagerBase<MatchManager>.Instance.MyState == MatchManager.State.Playing && BallSpawner.Ball != null);
            // The control scheme opens over the first game, so it is closed here when present to
            // leave the game window in front.
            if (ControlSchemeWindow.Instance.IsOpened)
            {
                Game.Call("ControlSchemeWindow.OpenPrevWindow");
            }
        }

        /// <summary>What another device running the game publishes about its player (as this one does), with its premium tier.</summary>
        static Hashtable Friend(PremiumType premium)
        {
            var props = new Hashtable();
            // Copies every property this player publishes, so the friend looks like another device
            // running the same game; only the premium tier is then replaced.
            foreach (var p in PhotonNetwork.player.CustomProperties)
            {
                props[p.Key] = p.Value;
            }
            props["PURCHASED_PREMIUM"] = premium;
            return props;
        }

        static void Shoot()
        {
            Game.Call("ShootButton.Shoot");
            // Five frames let the shot start the ball moving before the test reads anything.
            EngineLoop.Frames(5);
        }

        /// <summary>The engine reports the ball hitting the floor.</summary>
        static void HitFloor()
        {
            // Reports an Enter contact between the ball's sphere and the Floor collider, then
            // advances one frame so that the hit is handled.
            Physics.ReportContact(BallSpawner.Ball.GetComponent<SphereCollider>(), GameObject.Find("Floor").GetComponent<Collider>(), ContactPhase.Enter);
            EngineLoop.Frame();
        }

        [Fact]
        public void Workshop_buys_a_drone_for_coins_and_equips_it_on_the_menu_ball_and_after_a_restart()
        {
            // The two runs share one data path, so the second one checks what the first one saved.
            string data = Sandbox.NewDataPath();
            Sandbox.Run(() =>
            {
                Game.Start();
                ManagerBase<MoneyManager>.Instance.ChangeCoins(1000);
                Game.Call("WorkshopWindow.Open");
                Assert.Equal("Classic", Shown("browsedProductNameText"));
                // Only the starting drone is owned, out of 16.
                Assert.Equal("1/16", Shown("dronesCountText"));

                Game.Call("WorkshopWindow.BrowseOtherProduct", "true");
                Assert.Equal("Scout", Shown("browsedProductNameText"));
                // The scout costs 500, so 1000 coins leave 500 after the purchase.
                Assert.Equal("500", Shown("productPriceText"));
                // Browsing alone does not change the equipped drone; the menu ball keeps the
                // classic skin until the purchase.
                Assert.Equal("SkinClassic(Clone)", MenuDrone);
                Game.Call("WorkshopWindow.BuyProduct");
                EngineLoop.Frames(3);

                Assert.Equal(500, ManagerBase<MoneyManager>.Instance.CurCoins);
                Assert.Equal("2/16", Shown("dronesCountText"));
                Assert.Equal("SkinScout(Clone)", MenuDrone);
                // The other colour of an owned drone costs half; it is only shown, not equipped.
                Game.Call("WorkshopWindow.OnPressColorPanelButton", "1");
                EngineLoop.Frames(3);
                Assert.Equal("250", Shown("productPriceText"));
                // A pressed colour variant is only previewed on the menu ball; going back to the
                // menu restores the scout that is equipped.
                Assert.Equal("SkinScoutYellow(Clone)", MenuDrone);
                Game.Call("WorkshopWindow.BackToMenu");
                EngineLoop.Frames(3);
                Assert.Equal(MenuWindow.Instance, Window.CurWindow);
                Assert.Equal("SkinScout(Clone)", MenuDrone);
                Assert.Empty(EngineLoop.Errors);
            }, data);
            Sandbox.Run(() =>
            {
                Game.Start();
                EngineLoop.Frames(3);
                Assert.Equal("SkinScout(Clone)", MenuDrone);
                Assert.Equal(500, ManagerBase<MoneyManager>.Instance.CurCoins);
                Game.Call("WorkshopWindow.Open");
                Assert.Equal("2/16", Shown("dronesCountText"));
                // Buying with coins never grants premium.
                Assert.Equal(PremiumType.None, ManagerBase<IAPManager>.Instance.PurchasedPremium);
            }, data);
        }

        [Fact]
        public void Workshop_rules_required_drones_coins_modes_browsing_back_and_the_random_drone() => Sandbox.Run(() =>
        {
            Game.Start();
            Game.Call("WorkshopWindow.Open");
            // The first product shows a description, and the re-shot, reached below, shows none.
            Assert.Contains(Game.Show(), s => s.Contains("Desc"));
            // Previous from the first wraps to the last: the re-shot needs six owned drones, and shows no description.
            Game.Call("WorkshopWindow.BrowseOtherProduct", "false");
            // Going back from the first product wraps to the last one, number 8 of 8.
            Assert.Equal("Re-shot", Shown("browsedProductNameText"));
            Assert.DoesNotContain(Game.Show(), s => s.Contains("Desc"));
            Assert.Equal("8/8", Shown("browsedProductIndexText"));
            // With one drone owned and six needed, the text asks for 6 - 1 = 5 more.
            Assert.Equal("Own 5 more drones to unlock", Shown("productClosedPanel/ClosedText"));
            Assert.False(Workshop.transform.Find("buyProductButton").gameObject.activeSelf);
            Game.Call("WorkshopWindow.BrowseOtherProduct", "true");
            // Two steps forward from the last one, wrapping past the first, reach the scout.
            Game.Call("WorkshopWindow.BrowseOtherProduct", "true");
            // Without the coins the scout's button does nothing.
            Assert.False(Workshop.transform.Find("buyProductButton").GetComponent<Button>().interactable);
            Game.Call("WorkshopWindow.BuyProduct");
            // Without the coins the purchase does nothing, so the owned count stays at 1 of 16.
            Assert.Equal("1/16", Shown("dronesCountText"));

            Game.Call("WorkshopWindow.SetTrailsMode");
            // Switching to the trails mode leaves the remembered browse mode at Drones, according
            // to this assertion.
            Assert.Equal(WorkshopWindow.BrowseMode.Drones, ManagerBase<WorkshopManager>.Instance.lastBrowseMode);
            Game.Call("WorkshopWindow.SetDronesMode");
            Assert.Equal("Classic", Shown("browsedProductNameText"));
            // The random-drone choice is switched on here, and Escape leaves the workshop with it
            // still set.
            Game.Call("WorkshopWindow.SwitchRandomDrone");
            UnityEngine.Input.Tap(KeyCode.Escape);
            EngineLoop.Frame();
            Assert.Equal(MenuWindow.Instance, Window.CurWindow);

            // The random drone is one of the owned ones.
            Equip(1);
            // Equip opens the workshop and buys the scout, and the random-drone choice stays on.
            Assert.True(ManagerBase<WorkshopManager>.Instance.isRandomDrone);
            Steps.PlayLevel();
            // With random chosen, the match skin is one of the two owned drones.
            Assert.Contains(Local<BallSkinTransform>().name, new[] { "SkinClassic(Clone)", "SkinScout(Clone)" });
        });

        [Fact]
        public void The_random_drone_choice_is_kept_after_a_restart()
        {
            string data = Sandbox.NewDataPath();
            Sandbox.Run(() =>
            {
                Game.Start();
                Game.Call("WorkshopWindow.Open");
                // Only the random-drone switch changes in the first run, so the second run proves
                // the choice was saved.
                Game.Call("WorkshopWindow.SwitchRandomDrone");
                Game.Call("WorkshopWindow.BackToMenu");
            }, data);
            Sandbox.Run(() =>
            {
                Game.Start();
                Assert.True(ManagerBase<WorkshopManager>.Instance.isRandomDrone);
            }, data);
        }

        [Fact]
        public void Buying_a_drone_whose_sound_pack_is_empty_still_runs_the_purchase_achievements() => Sandbox.Run(() =>
        {
            Game.Start();
            ManagerBase<MoneyManager>.Instance.ChangeCoins(750);
            Game.Call("WorkshopWindow.Open");

            // Both colours of the scout (no clips of its own): "favourite" and its 500 coins.
            Buy(1);
            Game.Call("WorkshopWindow.OnPressColorPanelButton", "1");
            Game.Call("WorkshopWindow.BuyProduct");

            // Exactly one achievement is counted even though the scout has no sound clips of its
            // own.
            Assert.Equal(1, ManagerBase<AchievmentManager>.Instance.CountReceivedAcheivments);
            Assert.Equal(500, ManagerBase<MoneyManager>.Instance.CurCoins);
        });

        [Fact]
        public void The_colour_panel_frames_as_selected_only_the_equipped_variant() => Sandbox.Run(() =>
        {
            Game.Start();
            Game.Call("WorkshopWindow.Open");
            Image Frame(int i) => Workshop.transform.Find("ColorPanel" + i + "/Frame").GetComponent<Image>();
            // The classic drone's first colour is the one equipped, so only its frame is yellow.
            Assert.Equal(Color.yellow, Frame(0).color);

            // The scout is not owned: none of its colours is the equipped drone.
            Game.Call("WorkshopWindow.BrowseOtherProduct", "true");

            Assert.Equal(Color.white, Frame(0).color);
            Assert.Equal(Color.white, Frame(1).color);
        });

        [Fact]
        public void Match_spawns_the_selected_skin_trail_shadow_and_sound_which_follow_the_ball() => Sandbox.Run(() =>
        {
            Game.Start();
            // Buys and equips the scout, so the level spawns the scout's skin and trail prefabs.
            Equip(1);
            Steps.PlayLevel();
            BallSkinTransform skin = Local<BallSkinTransform>();
            BallSkinTrail trail = Local<BallSkinTrail>();
            Assert.Equal("SkinScout(Clone)", skin.name);
            Assert.Equal("TrailScout(Clone)", trail.name);
            TrailRenderer line = trail.trails[0].trailRenderer;
            // The trail stays hidden until the ball is shot.
            Assert.False(line.enabled);

            Shoot();
            Vector3 ball = BallSpawner.Ball.transform.position;
            // The shot moved the ball away from the start point, half a unit above the start hole,
            // so the distance checks below compare against a moving ball.
            Assert.NotEqual(Vector3.zero, ball - GolfHole.Instances.First(h => h.IsStartHole).transform.position - Vector3.up * 0.5f);
            // Each part copies the ball's place in its fixed step, so it trails the ball by at most that step.
            Assert.InRange(Vector3.Distance(ball, skin.transform.position), 0f, 0.5f);
            Assert.InRange(Vector3.Distance(ball, trail.transform.position), 0f, 0.5f);
            Assert.True(line.enabled);
            Assert.True(line.positionCount > 1);
            // The shadow lies on the floor under the ball.
            MeshRenderer shadow = Local<BallSkinShadow>().GetComponent<MeshRenderer>();
            Assert.True(shadow.enabled);
            // The shadow is kept at height 0 and placed under the ball's x and z.
            Assert.Equal(0f, shadow.transform.position.y, 3);
            Assert.InRange(Vector3.Distance(new Vector3(ball.x, 0f, ball.z), shadow.transform.position), 0f, 0.5f);
            // The ball stops and the trail goes; the player turns trails off in the settings: the next shot shows none.
            Steps.FramesUntil(() => BallSpawner.Ball.GetComponent<BallMovement>().CurMovementState == BallMovement.MovementState.Stopped);
            // The 30 frames after the stop give the trail time to switch off.
            EngineLoop.Frames(30);
            Assert.False(line.enabled);
            // Trails turned off in the settings keep the trail hidden on the next shot.
            Game.Call("TrailVisibiliyPanel.SwitchTrailVisibility");
            Shoot();
            Assert.False(line.enabled);

            // The floor hit of a soft shot is quiet; a full-power one plays the scout's sound (the ball sound's own clip: the
            // scout has none).
            AudioSource sounds = Camera.main.GetComponent<AudioSource>();
            // Power 0 makes a soft shot whose landing plays no ballHit clip; power 1 makes a shot
            // whose landing does.
            foreach (string power in new[] { "0", "1" })
            {
                Steps.FramesUntil(() => BallSpawner.Ball.GetComponent<BallMovement>().CurMovementState == BallMovement.MovementState.Stopped);
                // Each shot waits for the ball to stop first, so its power and landing are not
                // mixed with the previous shot.
                Game.Call("ShootButton.SetPower", power);
                Shoot();
                HitFloor();
                Assert.Equal(power == "1", sounds.LastOneShotClip?.name == "ballHit");
            }
            Assert.Empty(EngineLoop.Errors);
        });

        [Fact]
        public void A_level_camera_without_an_audio_source_leaves_the_ball_sounds_out() => Sandbox.Run(() =>
        {
            Game.Start();
            // Runs when the level camera spawns and removes its audio source before the ball
            // sounds look for it.
            BallCameraSpawner.spawnCameraEvent += () => Object.DestroyImmediate(Camera.main.GetComponent<AudioSource>());
            Steps.PlayLevel();

            Shoot();
            // The shot still moves the ball even though its sounds have no source to play from.
            Assert.Equal(BallMovement.MovementState.Moving, BallSpawner.Ball.GetComponent<BallMovement>().CurMovementState);
            Assert.Empty(EngineLoop.Errors);
        });

        [Fact]
        public void The_laser_burns_the_skin_and_hides_the_trail_until_the_blow_ends() => Sandbox.Run(() =>
        {
            Game.Start();
            Steps.PlayLevel();
            Shoot();
            BallSkinTransform skin = Local<BallSkinTransform>();
            Renderer model = skin.meshRenderers[0];
            Material own = model.sharedMaterial;
            // The first grandchild of the effects part holds the laser-blow effect object.
            GameObject blow = Local<BallSkinEffects>().transform.GetChild(0).GetChild(0).gameObject;

            // A laser trap hits the ball.
            BallSpawner.Ball.GetComponent<BallLaserBeh>().LaserBlow();
            // Twenty frames into the burn, the effect shows, the skin uses a dissolve material and
            // a smaller scale, the trail is off and the laser sound has played.
            EngineLoop.Frames(20);
            Assert.True(blow.activeSelf);
            Assert.StartsWith("Dissolve", model.sharedMaterial.name);
            Assert.True(skin.transform.localScale.x < skin.SkinScale);
            Assert.False(Local<BallSkinTrail>().trails[0].trailRenderer.enabled);
            Assert.Equal("laserBlow", Camera.main.GetComponent<AudioSource>().LastOneShotClip.name);

            // Sixty more frames end the blow, and the skin gets back its own material and full
            // scale.
            EngineLoop.Frames(60);
            Assert.False(blow.activeSelf);
            Assert.Equal(own, model.sharedMaterial);
            Assert.Equal(skin.SkinScale, skin.transform.localScale.x);
            Assert.Empty(EngineLoop.Errors);
        });

        [Fact]
        public void Special_skins_reshot_calibrator_airborne_and_aqueduct_do_their_part() => Sandbox.Run(() =>
        {
            Game.Start();
            // The re-shot shoots again while the ball still rolls on the floor; its crown floats with it.
            Equip(7);
            Assert.Equal(true, PhotonNetwork.player.CustomProperties["IS_RESHOT_SKIN"]);
            Steps.PlayLevel();
            Assert.True(Local<SkinReshotCrown>().gameObject.activeSelf);
            Shoot();
            HitFloor();
            EngineLoop.Frames(60);
            // The ball still rolls on the floor after the hit; a second shot then must use one
            // more hit and record the push time.
            int hits = LevelRestarter.Instance.HitsLeft;
            Shoot();
            Assert.Equal(hits - 1, LevelRestarter.Instance.HitsLeft);
            Assert.True(PhotonNetwork.player.CustomProperties.ContainsKey("BALL_PUSH_TIME"));
            LeaveToMenu();

            // The calibrator changes its material, its trail's and its hit sound together, through a player property.
            SelectOwned(6);
            Steps.PlayLevel();
            EngineLoop.Frames(40);
            // The calibrator publishes its current material index as a player property, and its
            // skin, trail and hit sound all follow that one value.
            int index = (int)PhotonNetwork.player.CustomProperties["SKIN_CALIBRATOR_MATERIAL_INDEX"];
            Assert.Equal("Calibrator" + index, Local<BallSkinTransform>().meshRenderers[0].sharedMaterial.name);
            Assert.StartsWith("CalibratorTrail" + index + " ", Local<BallSkinTrail>().trails[0].trailRenderer.sharedMaterial.name);
            // A speed of 40 makes the floor hit strong enough to play the skin's hit sound.
            BallSpawner.Ball.GetComponent<Rigidbody>().velocity = Vector3.forward * 40f;
            HitFloor();
            Assert.Equal("SkinCalibratorHit" + index, Camera.main.GetComponent<AudioSource>().LastOneShotClip.name);
            LeaveToMenu();

            // The airborne folds its thorns in near an obstacle; its trail turns to the grounded material.
            SelectOwned(2);
            Steps.PlayLevel();
            SkinAirborne airborne = Local<BallSkinTransform>().GetComponent<SkinAirborne>();
            TrailRenderer line = Local<BallSkinTrail>().trails[0].trailRenderer;
            // The thorns open when clear of obstacles, and the trail then uses the flying
            // material.
            Steps.FramesUntil(() => airborne.IsThornsEnabled, 60);
            Assert.Equal("TrailFlying", line.sharedMaterial.name);
            Collider detector = airborne.transform.Find("ObstacleDetector").GetComponent<Collider>();
            // A Stay contact between the obstacle detector and the floor stands for an obstacle
            // close by; the thorns fold and the trail turns to the airborne material.
            Physics.ReportContact(detector, GameObject.Find("Floor").GetComponent<Collider>(), ContactPhase.Stay);
            Steps.FramesUntil(() => !airborne.IsThornsEnabled, 10);
            Assert.Equal("TrailAirborne", line.sharedMaterial.name);
            LeaveToMenu();

            // The aqueduct's glow brightens with speed; its trail shows only while it flies.
            SelectOwned(3);
            Steps.PlayLevel();
            // The glow's alpha is 0.2 at rest and rises with the ball's speed.
            Material glow = Local<BallSkinTransform>().transform.Find("SkinAqueductGlow").GetComponent<MeshRenderer>().material;
            line = Local<BallSkinTrail>().trails[0].trailRenderer;
            Assert.Equal(0.2f, glow.GetColor("_TintColor").a, 3);
            Game.Call("ShootButton.SetPower", "0.5");
            Shoot();
            Assert.True(glow.GetColor("_TintColor").a > 0.2f);
            Assert.True(line.enabled);
            Steps.FramesUntil(() => BallSpawner.Ball.GetComponent<BallMovement>().CurMovementState == BallMovement.MovementState.Stopped);
            // Once the ball stops, 30 frames let the aqueduct's trail switch off.
            EngineLoop.Frames(30);
            Assert.False(line.enabled);
            Assert.Empty(EngineLoop.Errors);
        });

        [Fact]
        public void The_calibrator_trail_keeps_one_copy_of_its_material_as_it_changes() => Sandbox.Run(() =>
        {
            Game.Start();
            // Equips the calibrator by buying up to product 6.
            Equip(6);
            Steps.PlayLevel();
            EngineLoop.Frames(40);
            TrailRenderer line = Local<BallSkinTrail>().trails[0].trailRenderer;
            Material first = line.sharedMaterial;
            object index = PhotonNetwork.player.CustomProperties["SKIN_CALIBRATOR_MATERIAL_INDEX"];
            // Waits for the calibrator to change its index, then two frames for the trail's
            // material to be swapped.
            Steps.FramesUntil(() => !PhotonNetwork.player.CustomProperties["SKIN_CALIBRATOR_MATERIAL_INDEX"].Equals(index), 60);
            EngineLoop.Frames(2);
            // The copy of the material swapped out is gone.
            Assert.True(first == null);
            Assert.Empty(EngineLoop.Errors);
        });

        [Fact]
        public void A_second_client_in_the_room_gets_the_skin_its_moves_the_trail_and_the_players_properties() => Sandbox.Run(() =>
        {
            Game.Start();
            Equip(1);
            PlayOnline();
            // The friend joins after the skin parts were made and gets them from the room's cache.
            PhotonCloud.Member friend = PhotonCloud.JoinRoom(PhotonNetwork.room.Name, "Friend", Friend(PremiumType.None));
            EngineLoop.Frames(5);
            Shoot();
            EngineLoop.Frames(10);

            // The room's cache brings the skin parts made before it joined; on its joining, the skin's place.
            Assert.Contains(friend.Received, m => m.Kind == "Instantiate" && m.Name == "SkinScout");
            Assert.Contains(friend.Received, m => m.Kind == "Instantiate" && m.Name == "TrailScout");
            Assert.Contains(friend.Received, m => m.Kind == "Rpc" && m.Name == "SyncPosRPC");
            // The shot: the trail shows; the drone streams its place, rotation, roll and speed.
            Assert.Contains(friend.Received, m => m.Kind == "Rpc" && m.Name == "UpdateTrailStateRPC" && (bool)m.Data[0]);
            // The last serialized state the friend received for the local drone holds four values:
            // place, rotation, roll and speed.
            PhotonCloud.Message moves = friend.Received.Last(m => m.Kind == "Serialize" && m.ViewId == Local<BallSkinTransform>().photonView.viewID);
            // The place streamed to the friend is within 1 unit of where the local drone is.
            Assert.InRange(Vector3.Distance(Local<BallSkinTransform>().transform.position, (Vector3)moves.Data[0]), 0f, 1f);
            Assert.Equal(4, moves.Data.Length);
            PhotonCloud.Member me = PhotonCloud.FindRoom(PhotonNetwork.room.Name).Members.First(m => m.IsThisClient);
            // Reads this client's properties as the room holds them: the trail shows and no
            // premium is set.
            Assert.Equal(true, me.CustomProperties["TRAIL_VISIBILITY"]);
            Assert.Equal(PremiumType.None, me.CustomProperties["PURCHASED_PREMIUM"]);
            Assert.Empty(EngineLoop.Errors);
        });

        [Fact]
        public void Another_players_trail_animates_with_that_players_speed() => Sandbox.Run(() =>
        {
            Game.Start();
            PlayOnline();
            PhotonCloud.Member friend = PhotonCloud.JoinRoom(PhotonNetwork.room.Name, "Friend", Friend(PremiumType.None));
            // The friend makes its own hydra drone and trail, which this client then shows as that
            // player's.
            int drone = friend.Instantiate("SkinHydra", Vector3.zero, Quaternion.identity);
            int trail = friend.Instantiate("TrailHydra", Vector3.zero, Quaternion.identity);
            EngineLoop.Frames(3);

            // The friend's ball flies at half the trail's top speed, its trail shown.
            friend.Serialize(drone, Vector3.zero, Quaternion.identity, Vector3.right, Vector3.forward * 23.5f);
            // The RPC shows the friend's trail; the trail animates only while shown.
            friend.SendRpc(trail, "UpdateTrailStateRPC", PhotonTargets.All, true, 0f);
            EngineLoop.Frames(3);

            Animator animator = Object.FindObjectsOfType<TrailAnimatorController>().First(t => t.photonView.viewID == trail).GetComponent<Animator>();
            Assert.Equal(0.5f, animator.speed, 3);
        });

        [Fact]
        public void After_a_reconnect_to_the_room_the_ball_still_has_its_sound() => Sandbox.Run(() =>
        {
            Game.Start();
            PlayOnline();

            PhotonCloud.DropConnection();
            // Waits until the client is back in the room and no network operation is still
            // running.
            Steps.FramesUntil(() => PhotonNetwork.inRoom && NetworkManager.Instance.Operation == Telranex.Network.NetworkOperation.ID.None);
            EngineLoop.Frames(3);

            AudioSource sounds = Camera.main.GetComponent<AudioSource>();
            int played = sounds.OneShotCount;
            // A speed of 40 makes the landing loud enough to play one more one-shot, the classic
            // drone's own hit sound.
            BallSpawner.Ball.GetComponent<Rigidbody>().velocity = Vector3.forward * 40f;
            HitFloor();
            Assert.Equal(played + 1, sounds.OneShotCount);
            Assert.StartsWith("SkinClassicHit", sounds.LastOneShotClip.name);
        });

        [Fact]
        public void A_laser_burn_running_when_the_connection_drops_goes_on_on_the_backup_skin() => Sandbox.Run(() =>
        {
            Game.Start();
            PlayOnline();
            Shoot();
            BallSpawner.Ball.GetComponent<BallLaserBeh>().LaserBlow();
            EngineLoop.Frames(5);

            PhotonCloud.DropConnection();
            // Checks during the reconnect itself, once its flag bit is set, when the skin parts in
            // use are the backup ones.
            Steps.FramesUntil(() => (NetworkManager.Instance.Operation & Telranex.Network.NetworkOperation.ID.Reconnect) != 0, 10);

            BallSkinEffects backup = SkinBase<BallSkinEffects>.BackupInstance;
            // The burn that started before the drop still runs on the backup skin, with the effect
            // showing and the dissolve material on.
            Assert.True(backup.transform.GetChild(0).GetChild(0).gameObject.activeSelf);
            Assert.StartsWith("Dissolve", SkinBase<BallSkinTransform>.BackupInstance.meshRenderers[0].sharedMaterial.name);
        });

        [Fact]
        public void Nick_colours_follow_each_players_tier_and_a_vip_room_asks_for_premium() => Sandbox.Run(() =>
        {
            Game.Start();
            PlayOnline();
            // The two friends differ only in their premium tier, so any difference in their nicks
            // comes from the tier.
            PhotonCloud.JoinRoom(PhotonNetwork.room.Name, "Gold", Friend(PremiumType.Legendary));
            PhotonCloud.JoinRoom(PhotonNetwork.room.Name, "Plain", Friend(PremiumType.None));
            EngineLoop.Frames(3);
            string Nick(string name) => ManagerBase<IAPManager>.Instance.GetPlayerColoredNick(PhotonNetwork.otherPlayers.First(p => p.NickName == name));
            Assert.Equal("<color=#FFEB04>Gold</color>", Nick("Gold"));
            Assert.Equal("<color=#FFFFFF>Plain</color>", Nick("Plain"));
            // A legendary player's nickname panel is made from the legendary prefab.
            Assert.Equal("NicknamePanelLegendary(Clone)", Object.FindObjectsOfType<PlayerNicknamePanel>().First(p => p.Player.NickName == "Gold").name);
            LeaveToMenu();

            // Without premium, entering a VIP room of the friends' list offers premium instead; back returns to the list.
            Game.Call("JoinLobbyButton.JoinLobby");
            Steps.FramesUntil(() => PhotonNetwork.insideLobby && PhotonNetwork.lobby.Name == "Friends");
            // The VIP room carries this client's current connect version, so it is listed as
            // joinable, with the VIP flag and the friends campaign mode shown in the lobby.
            var vip = new Hashtable { { "C1", GameConfigManager.Instance.GameConnectVersion }, { "VIP_ROOM", true }, { "GAME_MODE", MatchSetupManager.GameMode.FriendsCampaign } };
            PhotonCloud.CreateRoom("Vip", new RoomOptions { MaxPlayers = 4, IsOpen = true, IsVisible = true, CustomRoomProperties = vip, CustomRoomPropertiesForLobby = new[] { "C1", "VIP_ROOM", "GAME_MODE" } }, PhotonNetwork.lobby, "Host");
            Steps.FramesUntil(() => Object.FindObjectOfType<RoomRow>() != null, 200);
            Game.Call("RoomRow.EnterRoom");
            // Without premium, entering the VIP room opens the premium offer instead of joining
            // it.
            Assert.Equal(NeedPremiumWindow.Instance, Window.CurWindow);
            Game.Call("NeedPremiumWindow.Back");
            Assert.Equal(RoomsListWindow.Instance, Window.CurWindow);
        });

        [Fact]
        public void Premium_window_and_button_follow_the_tier_a_test_sets_and_nothing_else_grants_it() => Sandbox.Run(() =>
        {
            Game.Start();
            IAPManager iap = ManagerBase<IAPManager>.Instance;
            Text button = Object.FindObjectOfType<GetPremiumButton>().GetComponentInChildren<Text>();
            Assert.Equal(PremiumType.None, iap.PurchasedPremium);
            // No tier is set, and nothing else in the run grants one.
            Assert.False(iap.HaveUnlockProduct);
            Assert.Equal("Get premium", button.text);
            Game.Call("GetPremiumButton.OpenPremiumWindow");
            Assert.Equal(PremiumWindow.Instance, Window.CurWindow);
            Text Bonus(string name) => PremiumWindow.Instance.transform.Find(name).GetComponent<Text>();
            // The epic bonus is shown as +30000 before any tier is owned.
            Assert.Equal("+30000", Bonus("epicPremiumBonus").text);

            // The test's own purchase: Epic pays its coins, the texts follow at once, the window closes.
            iap.PurchasedPremium = PremiumType.Epic;
            EngineLoop.Frames(10);
            Assert.Equal(30000, ManagerBase<MoneyManager>.Instance.CurCoins);
            Assert.Equal("Upgrade premium", button.text);
            Assert.Equal("0", Bonus("epicPremiumBonus").text);
            // With Epic owned, its bonus drops to 0 and the legendary one shows +47777, the part
            // it still adds.
            Assert.Equal("+47777", Bonus("legendPremiumBonus").text);
            Assert.Equal(MenuWindow.Instance, Window.CurWindow);
            Assert.Equal(PremiumType.Epic, PhotonNetwork.player.CustomProperties["PURCHASED_PREMIUM"]);
            iap.PurchasedPremium = PremiumType.Legendary;
            // Upgrading to Legendary pays the rest at once: 30000 + 47777 = 77777, with no frame
            // needed.
            Assert.Equal(77777, ManagerBase<MoneyManager>.Instance.CurCoins);
            // At the top tier the get-premium button is hidden.
            Assert.False(button.gameObject.activeInHierarchy);
        });
    }
}
