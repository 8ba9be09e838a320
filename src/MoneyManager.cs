using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// Owns the player's coins, publishes them as the "COINS" player property, and runs the arena bet:
/// the master sets the room's "Bet", every player stakes it when the match starts, and the winner
/// takes the stakes of all players.
/// </summary>
public class MoneyManager : ManagerBase<MoneyManager>, ISaveable
{
    public static event Action coinsChangedEvent;
    public static event Action<int> MakeBetEvent;
    public static event Action<int, int> FinishBetEvent;

    [Save]
    private int curCoins;

    [SerializeField]
    private int maxBet = 1000;
    [SerializeField]
    private int maxVipBet = 10000;

    private int curMatchBet;
    private int curMatchBetPlayersCount;

    private static readonly string[] coinsSuffixes = { "", "K", "M", "B" };

    public int CurCoins => curCoins;
    public int MaxBet => maxBet;
    public int MaxVipBet => maxVipBet;

    protected override void OnInit()
    {
        UpdateCoinsProperty();

        SaveManager.LoadEndEvent += OnLoadEnd;
        NetworkManager.JoinRoomEvent += OnJoinRoom;
        MatchManager.ChangeStateEvent += OnMatchManagerChangeState;
        PlayerStatsManager.playingEndEvent += OnPlayingEnd;
    }

    private void OnDestroy()
    {
        SaveManager.LoadEndEvent -= OnLoadEnd;
        NetworkManager.JoinRoomEvent -= OnJoinRoom;
        MatchManager.ChangeStateEvent -= OnMatchManagerChangeState;
        PlayerStatsManager.playingEndEvent -= OnPlayingEnd;
    }

    public void ChangeCoins(int coins)
    {
        curCoins += coins;
        UpdateCoinsProperty();
        coinsChangedEvent?.Invoke();
        ManagerBase<AchievmentManager>.Instance.TryGetAchievments("dollars");
    }

    /// <summary>
    /// Up to digits digits the amount is written in full; a longer one is shortened with K, M or B
    /// and at most decimals decimals, cut rather than rounded. For example (4, 123456, 3) gives
    /// "123.4K" and (5, 250, 0) gives "250".
    /// </summary>
    public string GetCoinsAsString(int digits, int coins, int decimals = 1)
    {
        string sign = coins < 0 ? "-" : "";
        double value = Math.Abs((double)coins);
        int suffixIndex = 0;
        while (Math.Floor(value).ToString(CultureInfo.InvariantCulture).Length > digits && suffixIndex < coinsSuffixes.Length - 1)
        {
            value /= 1000d;
            suffixIndex++;
        }

        if (suffixIndex == 0)
        {
            return sign + Math.Abs((long)coins).ToString(CultureInfo.InvariantCulture);
        }

        int intDigits = Math.Floor(value).ToString(CultureInfo.InvariantCulture).Length;
        int shownDecimals = Math.Max(0, Math.Min(decimals, digits - intDigits));
        double scale = Math.Pow(10d, shownDecimals);
        value = Math.Floor(value * scale) / scale;
        string format = shownDecimals > 0 ? "0." + new string('#', shownDecimals) : "0";
        return sign + value.ToString(format, CultureInfo.InvariantCulture) + coinsSuffixes[suffixIndex];
    }

    /// <summary>
    /// A bet of 0 removes the room's bet.
    /// </summary>
    public void MakeBet(int bet)
    {
        NetworkManager.Instance.SetCustomProperty(PhotonNetwork.room, "Bet", bet > 0 ? (object)bet : null);
    }

    /// <summary>
    /// Only the master changes the room's settings, so other clients leave the bet as it is.
    /// </summary>
    public void CancelBet()
    {
        if (PhotonNetwork.inRoom && PhotonNetwork.isMasterClient && NetworkManager.Instance.ContainsCustomProperty(PhotonNetwork.room, "Bet"))
        {
            NetworkManager.Instance.SetCustomProperty(PhotonNetwork.room, "Bet", null);
        }
    }

    private void OnLoadEnd()
    {
        UpdateCoinsProperty();
        coinsChangedEvent?.Invoke();
    }

    private void OnJoinRoom(NetworkManager.JoinRoomType joinType)
    {
        UpdateCoinsProperty();
    }

    private void UpdateCoinsProperty()
    {
        NetworkManager.Instance.SetCustomProperty(PhotonNetwork.player, "COINS", curCoins);
    }

    /// <summary>
    /// The stake is taken when play starts, from every player of a bet arena; the number of players
    /// at that moment makes the prize.
    /// </summary>
    private void OnMatchManagerChangeState(MatchManager.State prevState, MatchManager.State curState)
    {
        if (prevState == MatchManager.State.PrePlayWaiting && curState == MatchManager.State.Playing &&
            ManagerBase<MatchSetupManager>.Instance.Mode == MatchSetupManager.GameMode.FriendsArenaBet &&
            ManagerBase<RoleManager>.Instance.IsPlayer(PhotonNetwork.player) &&
            NetworkManager.Instance.ContainsCustomProperty(PhotonNetwork.room, "Bet"))
        {
            curMatchBet = NetworkManager.Instance.GetCustomProperty<int>(PhotonNetwork.room, "Bet");
            curMatchBetPlayersCount = ManagerBase<RoleManager>.Instance.Players.Count();
            ChangeCoins(-curMatchBet);
            MakeBetEvent?.Invoke(curMatchBet);
            ManagerBase<SaveManager>.Instance.SaveLocal();
        }
    }

    /// <summary>
    /// The first place takes all stakes; every other place gets 0 coins and only its place reported.
    /// </summary>
    private void OnPlayingEnd()
    {
        if (curMatchBet == 0)
        {
            return;
        }

        var localPlayerStats = ManagerBase<PlayerStatsManager>.Instance.playersStats.Find(x => x.player.IsLocal);
        if (localPlayerStats != null)
        {
            int prize = localPlayerStats.place == 1 ? curMatchBet * curMatchBetPlayersCount : 0;
            if (prize > 0)
            {
                ChangeCoins(prize);
                ManagerBase<SaveManager>.Instance.SaveLocal();
            }
            FinishBetEvent?.Invoke(prize, localPlayerStats.place);
        }

        curMatchBet = 0;
    }
}
