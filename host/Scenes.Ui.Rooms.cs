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
            Titled(room, "guestFilterLocParams", "RoomWindow/guestFilterValue");
            Chat(ChatView(Kit.Add<NewChat>(ui, "RoomChat")), coroutines, false);

            return (rooms, room);
        }

        /// <summary>The password prompt: its title names the room.</summary>
        static void RoomPass(RoomPassWindow pass) => Titled(pass, "titleParam", "RoomEnterPassPanel/RoomPassName");

        /// <summary>The text whose parameters a window fills gets its term.</summary>
        static void Titled(Component window, string paramsField, string term)
        {
            var field = window.GetType().GetField(paramsField, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            ((Component)field.GetValue(window)).gameObject.AddComponent<Localize>().Term = term;
        }

        static readonly Sprite[] stickers = { Kit.Sprite("sticker0"), Kit.Sprite("sticker1"), Kit.Sprite("sticker2") };

        /// <summary>The chat's scroll view with its scrollbar, and its stickers. Both chats (room and in-game) are panels of
        /// the UI root, live together while online: each shows the messages of its state.</summary>
        static NewChat ChatView(NewChat chat)
        {
            ScrollRect scroll = chat.GetComponentInChildren<ScrollRect>(true);
            scroll.verticalScrollbar = Kit.Add<Scrollbar>(scroll.transform);
            Kit.Set(chat, "stickers", new System.Collections.Generic.List<Sprite>(stickers));
            Kit.Set(chat, "nonPremiumPlayerColor", Color.white);
            return chat;
        }
    }
}
