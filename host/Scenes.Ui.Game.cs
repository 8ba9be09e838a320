/*
 * Builds the inactive in-game window, whose controls share one PlayersPanel and one ShootButton
 * created first, then adds the in-game chat to the UI root.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static void BuildGame(Transform ui, CoroutineHelper coroutines)
        {
            GameWindow game = Kit.Add<GameWindow>(ui, active: false);
            Transform g = game.transform;
            PlayersPanel players = Kit.Add<PlayersPanel>(g);
            Kit.Set(players, "playerRowPrefab", Prefabs.PlayerRow);
            ShootButton shoot = Kit.Add<ShootButton>(g);
            Kit.Set(shoot, "playersPanel", players);
            // The shoot button must already have a child named powerSlider; that slider feeds each
            // value to SetPower.
            shoot.transform.Find("powerSlider").GetComponent<Slider>().onValueChanged.AddListener(shoot.SetPower);
            Kit.Set(game, "shootButton", shoot);
            Kit.Set(game, "playersPanel", players);
            Kit.Set(Kit.Add<PowerIncButton>(g), "shootButton", shoot);
            Kit.Add<ZoomButton>(g);
            Kit.Add<FreezeButton>(g);
            Kit.Add<ResetToPosButton>(g);
            Kit.Add<HitCounterPanel>(g);
            // A second hit counter, named OnlineHitCounterPanel, gets isOfflinePanel set to false;
            // the first keeps its default.
            Kit.Set(Kit.Add<HitCounterPanel>(g, "OnlineHitCounterPanel"), "isOfflinePanel", false);
            Kit.Add<LevelTimerPanel>(g);
            Kit.Set(Kit.Add<OpenPlayersPanelButton>(g), "playersPanel", players);
            Kit.Add<ObservePanel>(g);
            // NextMatchButton is added to the match-end panel's child named nextMatchButton.
            Kit.Add<MatchEndPanel>(g).transform.Find("nextMatchButton").gameObject.AddComponent<NextMatchButton>();
            Kit.Add<MainMenuButton>(g);
            TouchPanel touch = Kit.Add<TouchPanel>(g);
            Kit.Set(touch, "playersPanel", players);
            Kit.Set(touch, "shootButton", shoot);
            Kit.Add<RotatePanelSelector>(g);
            Kit.Add<PingWifiPanel>(g).GetComponentInChildren<Localize>(true).Term = "PingWifiPanel/ping";
            TeleportsOpenButton teleports = Kit.Add<TeleportsOpenButton>(g);
            Kit.Set(Kit.Add<TeleportButton>(g), "tpOpenButton", teleports);
            // The chat goes on the UI root, not the game window; the room chat makes the same call
            // with false.
            Chat(ChatView(Kit.Add<NewChat>(ui, "GameChat")), coroutines, true);

        }
    }
}
