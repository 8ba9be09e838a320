// Stand-in for UnityEngine.Animator and AnimatorStateInfo: triggers move between the states that the host declares (AddState/AddEvent), advanced in each fixed step; nothing is animated.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        readonly string state;

        internal AnimatorStateInfo(string state) => this.state = state;

        // A name matches with or without its layer, as "Notification" or "Base Layer.Notification".
        public bool IsName(string name) => name == state || name == "Base Layer." + state;
    }

    // Without declared states, a trigger leads to a state of its own name that lasts DefaultStateLength, then back to
    // the unnamed entry state. With declared states, a trigger no state answers stays set, as in Unity.
    // The animator advances in the fixed step (as Unity's "Animate Physics" update mode), by Time.fixedDeltaTime * speed.
    public class Animator : Behaviour
    {
        public const float DefaultStateLength = 1f;

        [Serializable]
        internal sealed class StateDef
        {
            public string name;
            public float length;
            public string trigger;
            public string next;
        }

        [Serializable]
        internal sealed class EventDef
        {
            public string state;
            public float time;
            public string function;
            public object argument;
        }

        static readonly List<Animator> all = new List<Animator>();

        List<StateDef> states = new List<StateDef>();
        List<EventDef> events = new List<EventDef>();
        float speedValue = 1f;
        [NonSerialized] StateDef current;
        [NonSerialized] float stateTime;
        [NonSerialized] bool stateEntered;
        [NonSerialized] bool needsReset;
        [NonSerialized] List<string> triggers = new List<string>();

        static Animator() => EngineLoop.PhysicsStep += Step;

        public Animator() => all.Add(this);

        public float speed
        {
            get => speedValue;
            set => speedValue = value;
        }

        /// <summary>Stand-in only (host): a state of the controller asset (the first is the entry); `trigger` leads to it; after `length` s (0: never) it goes to `next` (null: entry).</summary>
        public void AddState(string name, float length, string trigger = null, string next = null) =>
            states.Add(new StateDef { name = name, length = length, trigger = trigger, next = next });

        /// <summary>Stand-in only (host): an animation event: `time` s into `state`, `function`(`argument`) is sent to the MonoBehaviours of the animator's object.</summary>
        public void AddEvent(string state, float time, string function, object argument = null) =>
            events.Add(new EventDef { state = state, time = time, function = function, argument = argument });

        public void SetTrigger(string name)
        {
            if (!triggers.Contains(name))
            {
                triggers.Add(name);
            }
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(Current.name);

        StateDef Entry => states.Count > 0 ? states[0] : new StateDef { name = "", length = 0f };

        StateDef Current => current ??= Entry;

        void Enter(StateDef state)
        {
            current = state;
            stateTime = 0f;
            stateEntered = true;
        }

        static void Step()
        {
            all.RemoveAll(a => !a.IsAlive);
            foreach (Animator animator in all.ToArray())
            {
                GameObject go = animator.gameObject;
                if (go == null || go.IsAsset)
                {
                    continue;
                }
                if (!animator.enabled || !go.activeInHierarchy)
                {
                    animator.needsReset = true;
                    continue;
                }
                animator.Advance(Time.fixedDeltaTime * animator.speedValue);
            }
        }

        void Advance(float dt)
        {
            if (needsReset)
            {
                // As Unity: an animator that was disabled or deactivated starts again from its entry state.
                needsReset = false;
                current = null;
                stateTime = 0f;
                triggers.Clear();
            }
            if (current == null)
            {
                Enter(Entry);
            }
            foreach (string trigger in triggers)
            {
                StateDef target = states.Count == 0
                    ? new StateDef { name = trigger, length = DefaultStateLength }
                    : states.FirstOrDefault(s => s.trigger == trigger);
                if (target != null)
                {
                    triggers.Remove(trigger);
                    Enter(target);
                    break;
                }
            }
            StateDef state = Current;
            float from = stateEntered ? -1f : stateTime;
            stateEntered = false;
            stateTime += dt;
            bool ends = state.length > 0f && stateTime >= state.length;
            float to = ends ? state.length : stateTime;
            foreach (EventDef e in events.Where(e => e.state == state.name && e.time > from && e.time <= to).ToArray())
            {
                EngineLoop.Send(gameObject, e.function, e.argument);
            }
            if (ends && current == state)
            {
                Enter(state.next == null ? Entry : states.FirstOrDefault(s => s.name == state.next) ?? Entry);
            }
        }
    }
}
