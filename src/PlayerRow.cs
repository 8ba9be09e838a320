/*
 * Builds one row of the multiplayer players table from a Photon player's custom properties and the
 * current match state. PlayersPanel creates a row per client, sets player, then calls UpdateUI on
 * every refresh and sorts rows by CurrentSkill. UpdateUI picks a status term and colour, writes
 * the skill number, shows the kick button or owner mark, and fills nick, coins, stars and a
 * level-or-achievements counter. Properties missing on a fresh player leave the matching text
 * untouched.
 */
using System.Linq;
using Telranex.Network;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

//--------------------------------------------------------------------
/// <summary>
/// Компонент, соответствующий одному игроку в таблице-списке игроков.
/// </summary>
//--------------------------------------------------------------------
public class PlayerRow : MonoBehaviour {
    public PhotonPlayer player;

    /// <summary>
    /// Reads back the number UpdateUI last wrote into currentSkillText, so it is only meaningful
    /// after UpdateUI has run; PlayersPanel sorts rows by it.
    /// </summary>
    public int CurrentSkill => System.Convert.ToInt32(currentSkillText.text);

    [SerializeField] private Text starsText;
    [SerializeField] private Text achievementsText;
    [SerializeField] private Text nickNameText;

    [SerializeField] private Text stateText;
    [SerializeField] private Text coinsText;
    [SerializeField] private Localize stateLoc;
    [SerializeField] private LocalizationParamsManager stateParams;

    [SerializeField] private Color placeColor;
    [SerializeField] private Color inGameColor;
    [SerializeField] private Color readyColor;
    [SerializeField] private Color notReadyColor;
    [SerializeField] private Color disconnectColor;
    [SerializeField] private Color loadingColor;
    [SerializeField] private Color observerColor;
    [SerializeField] private Color chargingColor;
    [SerializeField] private Color dischargedColor;

    [SerializeField] private Text currentSkillText;

    [SerializeField] private Button kickButton;

    [SerializeField] private GameObject pingPanel;

    [SerializeField] private Text levelOrAchievsText;
    [SerializeField] private GameObject levelIcon;
    [SerializeField] private GameObject achievsIcon;

    [SerializeField] private GameObject playerOwnerCell;
        
    private PlayerStatsManager.PlayerStats playerStats;

    //--------------------------------------------------------------------
    /// <summary>
    /// Обновить текущую информацию об игроке.
    /// </summary>
    //--------------------------------------------------------------------
    public void UpdateUI()
    {
        // pvp game started (in match)
        var isPlaying = ManagerBase<MatchManager>.Instance.MyState == MatchManager.State.Playing ||
                        // match restart or next match is pvp, not friends
                        ManagerBase<MatchManager>.Instance.MyState == MatchManager.State.NextMatchAttempt &&
                        (ManagerBase<MatchSetupManager>.Instance.Mode & MatchSetupManager.GameMode.FriendsMask) == 0;

        // MyState is tested as flags here: any state bit shared with LoadingSceneMask counts as
        // loading.
        var isLoadingLevel = (ManagerBase<MatchManager>.Instance.MyState & MatchManager.State.LoadingSceneMask) != 0;

        // train mode, friend pvp 
        var isInMenu =
            // friend arena
            ManagerBase<MatchManager>.Instance.MyState == MatchManager.State.InMenu ||
            // match restart or next match is friends
            ManagerBase<MatchManager>.Instance.MyState == MatchManager.State.NextMatchAttempt &&
            (ManagerBase<MatchSetupManager>.Instance.Mode & MatchSetupManager.GameMode.FriendsMask) != 0;

        // Exactly one of the three state groups is handled; if none match, the status text keeps
        // its term and colour from the previous call.
        if (isPlaying) {
            if (ManagerBase<RoleManager>.Instance.IsPlayer(player)) {
                if (!player.IsInactive) {
                    stateLoc.SetTerm("playersPanel/inGameState");
                    stateText.color = inGameColor;
                } else {
                    stateLoc.SetTerm("playersPanel/disconnectedState");
                    stateText.color = disconnectColor;
                }
            } else {
                stateLoc.SetTerm("playersPanel/observerState");
                stateText.color = observerColor;
            }
        } else if (isLoadingLevel) {
            // A player counts as ready once their LEVEL_LOAD_TIME property exists, whatever its
            // value.
            if (player.CustomProperties.ContainsKey("LEVEL_LOAD_TIME")) {
                stateLoc.SetTerm("playersPanel/readyState");
                stateText.color = readyColor;
            } else {
                stateLoc.SetTerm("playersPanel/loadingState");
                stateText.color = loadingColor;
            }
        } else if (isInMenu) {
            // IS_DISCHARGED takes priority over READY_TO_START; a discharged player is further
            // split by whether charging has started.
            if (player.CustomProperties.ContainsKey("IS_DISCHARGED")) {
                if (player.CustomProperties.ContainsKey("CHARGE_START_TIME")) {
                    stateLoc.SetTerm("playersPanel/charging");
                    stateText.color = chargingColor;
                    // Remaining charge = start time + ChargingTime − network time, truncated by
                    // the int cast. Example: start 100.0, ChargingTime 30, now 112.4 gives 17.6,
                    // shown as 17. CHARGE_START_TIME must be stored as a double for the unboxing
                    // cast.
                    var chargingSecsLeft = (int)((double)player.CustomProperties["CHARGE_START_TIME"] + ManagerBase<AdsManager>.Instance.ChargingTime -
                                                 NetworkTimer.Instance.GetTime());
                    // Clamped to [0, ChargingTime] so an expired charge shows 0 and clock skew
                    // cannot show more than the full charge time.
                    chargingSecsLeft = Mathf.Clamp(chargingSecsLeft, 0, ManagerBase<AdsManager>.Instance.ChargingTime);
                    stateParams.SetParameterValue("chargingSec", chargingSecsLeft.ToString(), true);
                } else {
                    stateLoc.SetTerm("playersPanel/discharged");
                    stateText.color = dischargedColor;
                }
            } else if (player.CustomProperties.ContainsKey("READY_TO_START")) {
                stateLoc.SetTerm("playersPanel/readyState");
                stateText.color = readyColor;
            } else {
                stateLoc.SetTerm("playersPanel/notReadyState");
                stateText.color = notReadyColor;
            }
        }

        // During a match the live skill comes from PlayerStatsManager, truncated to int; otherwise
        // the room-level CURRENT_ROOM_SKILL property is shown. Both fall back to "0", which keeps
        // CurrentSkill parseable.
        if (isPlaying || ManagerBase<MatchManager>.Instance.MyState == MatchManager.State.NextMatchAttempt) {
            var curPlayerStats = ManagerBase<PlayerStatsManager>.Instance.playersStats.Find(x => x.player == player);
            if (curPlayerStats != null) {
                currentSkillText.text = ((int)curPlayerStats.CurrentSkill).ToString();
            } else {
                currentSkillText.text = "0";
            }
        } else {
            if (player.CustomProperties.ContainsKey("CURRENT_ROOM_SKILL")) {
                currentSkillText.text = player.CustomProperties["CURRENT_ROOM_SKILL"].ToString();
            } else {
                currentSkillText.text = "0";
            }
        }
        
        // Only the master client can kick, never itself, and not a player whose charge is running.
        kickButton.interactable =
            PhotonNetwork.isMasterClient &&
            player != PhotonNetwork.player &&
            !player.CustomProperties.ContainsKey("CHARGE_START_TIME");
        // In the menu state each row shows either the kick button or the owner cell, depending on
        // whether this row's player is master; outside the menu both are hidden.
        kickButton.gameObject.SetActive(ManagerBase<MatchManager>.Instance.MyState == MatchManager.State.InMenu && !player.IsMasterClient);
        playerOwnerCell.SetActive(ManagerBase<MatchManager>.Instance.MyState == MatchManager.State.InMenu && player.IsMasterClient);

        nickNameText.text = ManagerBase<IAPManager>.Instance.GetPlayerColoredNick(player);
        // COINS may not be set yet on a player who just joined, like the keys checked below.
        if (player.CustomProperties.ContainsKey("COINS")) {
            coinsText.text = ManagerBase<MoneyManager>.Instance.GetCoinsAsString(4, (int)player.CustomProperties["COINS"], 3);
        }

        if (player.CustomProperties.ContainsKey("STARS")) {
            starsText.text = player.CustomProperties["STARS"].ToString();
        }

        if (player.CustomProperties.ContainsKey("COUNT_COMPLETED_LEVELS") &&
            player.CustomProperties.ContainsKey("COUNT_RECEIVED_ACHIEVMENTS")) {
            // Once a player has completed at least as many levels as Database.LevelsData holds,
            // the achievements count replaces the level count. Example: 40 levels and 40 completed
            // shows achievements.
            if ((int)player.CustomProperties["COUNT_COMPLETED_LEVELS"] >= Database.LevelsData.Count) {
                achievsIcon.SetActive(true);
                levelIcon.SetActive(false);
                levelOrAchievsText.text = player.CustomProperties["COUNT_RECEIVED_ACHIEVMENTS"].ToString();
            } else {
                achievsIcon.SetActive(false);
                levelIcon.SetActive(true);
                levelOrAchievsText.text = player.CustomProperties["COUNT_COMPLETED_LEVELS"].ToString();
            }
        }
    }

    //--------------------------------------------------------------------
    public void Kick() {
        // Kicking is delegated entirely to NetworkManager; the row is removed later when the
        // client list changes.
        NetworkManager.Instance.Kick(player);
    }
}
