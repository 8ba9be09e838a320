/// <summary>
/// Collects the string keys for per-player custom properties, such as ping, readiness, coins,
/// stars, skin and trail options, level counts and match-stop or leave flags. Each value spells out
/// its constant's name, so code reading or writing a property uses the same exact string. Changing
/// a value would stop matching a property stored under the old key. Keys are compared as exact
/// strings, so case and spelling matter.
/// </summary>
public class PlayerCustomProperty
{
    public const string PING = "PING";
    
    public const string HOLE_SAVE_TIME = "HOLE_SAVE_TIME";
    public const string LEVEL_LOAD_TIME = "LEVEL_LOAD_TIME";
    public const string READY_TO_START = "READY_TO_START";
    public const string ARENA_SKILL = "ARENA_SKILL";
    public const string COINS = "COINS";
    public const string STARS = "STARS";
    public const string IS_PLAYER = "IS_PLAYER";
    public const string CURRENT_ROOM_SKILL = "CURRENT_ROOM_SKILL";
    public const string FINISH_SYNC = "FINISH_SYNC";
    public const string IS_DISCHARGED = "IS_DISCHARGED";
    public const string CHARGE_START_TIME = "CHARGE_START_TIME";
    public const string BALL_PUSH_TIME = "BALL_PUSH_TIME";
    public const string SKIN_CALIBRATOR_MATERIAL_INDEX = "SKIN_CALIBRATOR_MATERIAL_INDEX";
    public const string PURCHASED_PREMIUM = "PURCHASED_PREMIUM";
    public const string TRAIL_VISIBILITY = "TRAIL_VISIBILITY";
    public const string COUNT_COMPLETED_LEVELS = "COUNT_COMPLETED_LEVELS";
    public const string STOP_THIS_MATCH = "STOP_THIS_MATCH";
    public const string LEFT_THE_GAME = "LEFT_THE_GAME";
    public const string SKIN_RESHOT_CROWN_VISIBILITY = "SKIN_RESHOT_CROWN_VISIBILITY";
    public const string COUNT_RECEIVED_ACHIEVMENTS = "COUNT_RECEIVED_ACHIEVMENTS";
    public const string IS_RESHOT_SKIN = "IS_RESHOT_SKIN";
    public const string MAX_ALLOWED_LEVEL = "MAX_ALLOWED_LEVEL";
    public const string MAX_ALLOWED_LEVEL_ARENA = "MAX_ALLOWED_LEVEL_ARENA";
    public const string IS_DRONE_FREEZED = "IS_DRONE_FREEZED";
}
