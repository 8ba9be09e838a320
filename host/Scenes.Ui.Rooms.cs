using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static (RoomsListWindow, RoomWindow) BuildRooms(Transform ui, CoroutineHelper coroutines)
        {
            RoomsListWindow rooms = Kit.Add<RoomsListWindow>(ui, active: false);
            Kit.Set(rooms, "roomRowPrefab", Prefabs.RoomRow);
            Kit.Add<BackToMenuButton>(rooms.transform);
            Kit.Add<LobbyUsersPanel>(rooms.transform);

            RoomWindow room = Kit.Add<RoomWindow>(ui, active: false);
            Kit.Set(room, "playerRowPrefab", Prefabs.PlayerRow);
            Kit.Set(room, "levelInfoContainer", Object.FindObjectOfType<SceneNamesContainer>());
            Chat(Kit.Add<NewChat>(room.transform), coroutines, false);

            return (rooms, room);
        }
    }
}
