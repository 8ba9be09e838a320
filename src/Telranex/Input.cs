/*
 * Static event hub plus two constant tables: UI or input code calls a Fire method, and that
 * invokes the matching static event so listeners react without a reference to the caller. Every
 * Fire method uses a null-conditional invoke, so firing with no subscribers does nothing. Because
 * the events are static, a subscriber stays referenced until it removes its handler. EventCode
 * holds distinct byte codes and LobbyName holds fixed name strings.
 */
using System;
using UnityEngine;

namespace Telranex
{
    /// <summary>
    /// Inside namespace Telranex the name Input resolves to this class rather than
    /// UnityEngine.Input, so Unity's own input API needs its full name here.
    /// </summary>
    public class Input
    {
        // Forwards commands from screen input to Ball script and back
        // Mostly used to decouple a lot
        // Useques mechanics of delegates/events

        public static event System.Action PressNextMatchEvent;
        /// <summary>
        /// Handlers run synchronously on the caller's thread in subscription order; if one throws,
        /// the handlers after it are skipped.
        /// </summary>
        public static void FirePressNextMatch() => PressNextMatchEvent?.Invoke();

        public static event System.Action PressResetToPosEvent;
        public static void FirePressResetToPos() => PressResetToPosEvent?.Invoke();

        public static event System.Action PressBallPushEvent;
        public static void FirePressBallPush() => PressBallPushEvent?.Invoke();

        public static event System.Action<Vector2> TouchRotateEvent;
        /// <summary>
        /// The vector is passed through unchanged, so any scaling is up to the subscribers.
        /// </summary>
        public static void FireTouchRotateBall(Vector2 value) => TouchRotateEvent?.Invoke(value);

        public static event Action<float> SetBallPowerEvent;
        public static void FireSetBallPower(float power) => SetBallPowerEvent?.Invoke(power);

        public static event Action<float> SendZoomDeltaEvent;
        public static void FireSendZoomDelta(float delta) => SendZoomDeltaEvent?.Invoke(delta);

        public static event Action SetMusicSliderEvent;
        public static void FireSetMusicSliderEvent() => SetMusicSliderEvent?.Invoke();

        // Settings
        public static event Action<bool> PressVSyncEvent;
        public static void FirePressVSyncEvent(bool state) => PressVSyncEvent?.Invoke(state);

        public static event Action<bool> PressAntiAliasingToggleEvent;
        public static void FirePressAntiAliasingToggleEvent(bool state) => PressAntiAliasingToggleEvent?.Invoke(state);

        public static event Action<float> PressParticlesSliderEvent;
        public static void FirePressParticlesSliderEvent(float percent) => PressParticlesSliderEvent?.Invoke(percent);

        public static event Action<Vector2> SetResolutionEvent;
        public static void FireSetResolutionEvent(Vector2 resolution) => SetResolutionEvent?.Invoke(resolution);

        public static event Action<int> PressTeleportEvent;
        /// <summary>
        /// The int is forwarded as given, with no range check here.
        /// </summary>
        public static void FirePressTeleportEvent(int keyboardButton) => PressTeleportEvent?.Invoke(keyboardButton);

        // Online
        public static event Action<int> ChangeBetEvent;
        public static void FireChangeBetEvent(int bet) => ChangeBetEvent?.Invoke(bet);

        public static event Action<bool> ChangeReadyStateEvent;
        public static void FireChangeReadyStateEvent(bool state) => ChangeReadyStateEvent?.Invoke(state);

        // Camera
        public static event Action ChangeFieldOfViewEvent;
        public static void FireChangeFieldOfViewEvent() => ChangeFieldOfViewEvent?.Invoke();

        public static event Action<bool> ChangeBlurEffectEvent;
        public static void FireChangeBlurEffectEvent(bool state) => ChangeBlurEffectEvent?.Invoke(state);
    }

    /// <summary>
    /// Codes 0 to 5 are each unique, so a receiver can tell events apart by code alone; being
    /// const, they are copied into calling code at build time, so changing one needs callers
    /// rebuilt.
    /// </summary>
    public class EventCode
    {
        // Chat
        public const byte CHAT_TEXT_MESSAGE = 0;
        public const byte CHAT_STICKER_MESSAGE = 1;
        public const byte CHAT_SYSTEM_MESSAGE = 2;

        // Room
        public const byte KICK = 3;
        public const byte DISCONNECT = 4;
        public const byte DESTROY_CROWN = 5;
    }

    public class LobbyName
    {
        /// <summary>
        /// Const strings too, so they are copied into callers at build time just like the EventCode
        /// values.
        /// </summary>
        public const string OnlineCampaign = "OnlineCampaign";
        public const string Arena1x1 = "Arena1x1";
        public const string Friends = "Friends";
    }
}
