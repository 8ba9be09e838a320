using System;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The project's prefabs, made once per run, with blank placeholder art. The ones the game loads by name are
    /// registered in Resources.
    /// </summary>
    public static class Prefabs
    {
        static readonly Dictionary<string, GameObject> made = new Dictionary<string, GameObject>();

        /// <summary>A prefab made once by its builder; registered in Resources under its name when asked.</summary>
        public static GameObject Get(string name, bool ui, Action<GameObject> build, bool resource = false)
        {
            if (!made.TryGetValue(name, out GameObject prefab))
            {
                // Known before it is built, so prefabs may refer to each other.
                prefab = Kit.Prefab(name, ui, _ => { });
                made[name] = prefab;
                if (resource)
                {
                    Resources.Register(name, prefab);
                }
                using (EngineLoop.AssetScope())
                {
                    build(prefab);
                }
            }
            return prefab;
        }

        /// <summary>A UI prefab holding one wired component.</summary>
        public static GameObject Ui<T>(string name) where T : Component => Get(name, true, go => Kit.On<T>(go));

        public static GameObject LevelButton => Get("LevelButton", true, go =>
        {
            go.AddComponent<Button>();
            Kit.On<LevelButton>(go);
        });

        public static GameObject RoomRow => Ui<RoomRow>("RoomRow");

        public static GameObject PlayerRow => Ui<PlayerRow>("PlayerRow");

        public static GameObject StickerButton => Get("StickerButton", true, go =>
        {
            go.AddComponent<Image>();
            go.AddComponent<Button>();
            go.AddComponent<StickerButton>();
        });

        /// <summary>A chat message: one text for a player's words or, localized, a system message; an image for a sticker.</summary>
        public static GameObject ChatMessage => Get("ChatMessage", true, go =>
        {
            NewChatMessageBlock block = go.AddComponent<NewChatMessageBlock>();
            block.rectTransform = (RectTransform)go.transform;
            block.canvasGroup = go.AddComponent<CanvasGroup>();
            block.layoutElement = go.AddComponent<LayoutElement>();
            GameObject message = Kit.Ui("Message", go.transform);
            block.message = message.AddComponent<Text>();
            block.paramsManager = message.AddComponent<LocalizationParamsManager>();
            block.chatMessageLocalize = message.AddComponent<Localize>();
            block.sticker = Kit.Ui("Sticker", go.transform).AddComponent<Image>();
        });

        public static GameObject SimpleNotification => Get("SimpleNotification", true, go =>
        {
            NotificationAnimator(go);
            Kit.On<SimpleNotificationPanel>(go);
        });

        /// <summary>The shots added at a checkpoint: a simple notification that the match's end takes away.</summary>
        public static GameObject HitsNotification => Get("HitsNotification", true, go =>
        {
            NotificationAnimator(go);
            Kit.On<SimpleNotificationPanel>(go).isHitNotification = true;
        });

        public static GameObject DoubleNotification => Get("DoubleNotification", true, go =>
        {
            NotificationAnimator(go);
            Kit.On<DoubleNotificationPanel>(go);
        });

        public static GameObject StarsNotification => Get("StarsNotification", true, go =>
        {
            NotificationAnimator(go);
            Kit.On<StarsNotificationPanel>(go);
        });

        /// <summary>A notification's fade group and pop-up animator: the "Notification" trigger plays the pop-up, then it is idle again.</summary>
        static void NotificationAnimator(GameObject go)
        {
            go.AddComponent<CanvasGroup>();
            Animator animator = go.AddComponent<Animator>();
            animator.AddState("Idle", 0f);
            animator.AddState("Notification", 2f, "Notification");
        }

        public static GameObject DropdownOption => Get("DropdownOption", true, go =>
        {
            go.AddComponent<Image>();
            go.AddComponent<Button>();
            GameObject label = Kit.Ui("Label", go.transform);
            label.AddComponent<Text>();
            label.AddComponent<LocalizationParamsManager>();
            label.AddComponent<Localize>();
        });
    }
}
