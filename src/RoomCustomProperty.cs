/// <summary>
/// Collects the string keys for room-wide custom properties. The level name and game room version
/// use the short codes "C0" and "C1". The other keys repeat their own names, and only BET differs
/// in case, so each must be matched exactly.
/// </summary>
public class RoomCustomProperty
{
    public const string LEVEL_NAME = "C0";
    public const string GAME_ROOM_VERSION = "C1";
    public const string START_LEVEL_LOAD_TIME = "START_LEVEL_LOAD_TIME";
    public const string ROOM_PASS = "ROOM_PASS";
    public const string NUMBER_OF_MATCHES = "NUMBER_OF_MATCHES";
    public const string ROOM_ID = "ROOM_ID";
    public const string GAME_MODE = "GAME_MODE";
    public const string LEVEL_DROPDOWN_OPTION = "LEVEL_DROPDOWN_OPTION";
    public const string GAME_STARTED = "GAME_STARTED";
    public const string BET = "Bet";
    public const string CUR_MATCH_NUMBER = "CUR_MATCH_NUMBER";
    public const string GUEST_FILTER = "GUEST_FILTER";
    public const string VIP_ROOM = "VIP_ROOM";
    public const string NEED_LEVEL_SYNC = "NEED_LEVEL_SYNC";
    public const string ROOM_NAME = "ROOM_NAME";
    public const string ENOUGH_COINS_FOR_BET = "ENOUGH_COINS_FOR_BET";
}
