/// <summary>
/// Declares lowercase string constants, split by blank lines into four groups. The class has no
/// state and no methods, so callers read the values directly as keys; for example,
/// AchievmentsConsts.Winstreak yields "winstreak".
/// </summary>
public class AchievmentsConsts
{
	public const string PartyKing = "partyking";
	public const string BattleRoyale = "battleroyale";
	public const string Recruit = "recruit";
	public const string Warrior = "warrior";
	public const string Winstreak = "winstreak";
	public const string Emperor = "emperor";

	public const string Favourite = "favourite";
	public const string Collector = "collector";

	public const string SniperMask = "sniper";
	public const string RacerMask = "racer";
	public const string ImmortalMask = "immortal";
	public const string Compleat = "compleat";

	public const string Dollars = "dollars";
	public const string Genious = "genious";
	public const string Dodge = "dodge";
	public const string Ouch = "ouch";
	public const string Original = "original";
	public const string Ofigenious = "ofigenious";

}
