using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The host's commands over the running game: frames, handler calls, player changes, keys, contacts and show.
    /// </summary>
    public static class Game
    {
        static Action<string> print = _ => { };

        /// <summary>Registers the scenes, loads the first scene (the Menu scene, or a level scene started directly) and runs
        /// its first frame.</summary>
        public static void Start(Action<string> output = null, string dataPath = null, string firstScene = "Menu")
        {
            print = output ?? (_ => { });
            if (dataPath != null)
            {
                EngineLoop.DataPath = dataPath;
            }
            Scenes.Register();
            Window.WindowOpenedEvent += _ => print("window: " + Window.CurWindow.GetType().Name);
            EngineLoop.LoadFirstScene(firstScene);
            EngineLoop.Frame();
        }

        public static void Execute(string line)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return;
            }
            string[] args = words.Skip(1).ToArray();
            switch (words[0])
            {
                case "frames":
                    EngineLoop.Frames(int.Parse(args[0], CultureInfo.InvariantCulture));
                    break;
                case "call":
                    Call(args[0], args.Skip(1).ToArray());
                    break;
                case "set":
                    Set(args[0], string.Join(" ", args.Skip(1)));
                    break;
                case "key":
                    UnityEngine.Input.Tap(Enum.Parse<KeyCode>(args[0], true));
                    break;
                case "touch":
                    Touch(args[0], args[1], args.Length > 2 ? Enum.Parse<ContactPhase>(args[2], true) : ContactPhase.Enter);
                    break;
                case "show":
                    foreach (string shown in Show())
                    {
                        print(shown);
                    }
                    break;
                default:
                    throw new ArgumentException("unknown command " + words[0]);
            }
        }

        /// <summary>Calls a public handler on the active component of a type ("Type.Method", "Type:2.Method"), as its button or
        /// event would: no property accessor, no method of the game's managers (services no control is wired to), nothing
        /// behind a button that is not interactable, no level that its level button keeps locked and no selecting of a
        /// product the player does not own; a parameter that takes the pointer's event data gets one.</summary>
        public static object Call(string target, params string[] args)
        {
            int dot = target.LastIndexOf('.');
            Component component = Find(target.Substring(0, dot));
            string name = target.Substring(dot + 1);
            MethodInfo method = component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                .FirstOrDefault(m => m.Name == name && !m.IsSpecialName && m.GetParameters().Count(p => !IsEventData(p)) == args.Length)
                ?? throw new ArgumentException($"{component.GetType().Name} has no handler {name} with {args.Length} arguments");
            if (component is IManager)
            {
                throw new InvalidOperationException($"{component.GetType().Name} is a service of the game, not a control");
            }
            Button button = component.GetComponent<Button>();
            if (button != null && !button.interactable)
            {
                throw new InvalidOperationException($"{target.Substring(0, dot)}'s button is not interactable");
            }
            string locked = args.FirstOrDefault(a => All(typeof(LevelButton)).Cast<LevelButton>()
                .Any(b => b.SceneName == a && !b.GetComponent<Button>().interactable));
            if (locked != null)
            {
                throw new InvalidOperationException($"{locked}'s level button is locked");
            }
            if (component is WorkshopWindow && name == nameof(WorkshopWindow.SelectProduct) && !Owned(component))
            {
                throw new InvalidOperationException("the browsed product is not owned");
            }
            int next = 0;
            object[] values = method.GetParameters()
                .Select(p => IsEventData(p) ? new PointerEventData() : Convert(args[next++], p.ParameterType)).ToArray();
            return method.Invoke(component, values);
        }

        static bool Owned(Component shop) => WorkshopManager.Instance.drones[(int)Field(shop, "browsedProductIndex")]
            .subProducts[(int)Field(shop, "browsedSubProductIndex")].GetPurchaseState();

        static bool IsEventData(ParameterInfo p) => typeof(BaseEventData).IsAssignableFrom(p.ParameterType);

        /// <summary>Sets what the player changes: a slider's value, an input field's text or a toggle, reached from the
        /// component through its fields ("Type.field[.field]").</summary>
        public static void Set(string path, string value)
        {
            string[] parts = path.Split('.');
            object current = Find(parts[0]);
            for (int i = 1; i < parts.Length; i++)
            {
                current = Field(current, parts[i]);
            }
            switch (current)
            {
                case Slider slider:
                    slider.value = (float)Convert(value, typeof(float));
                    break;
                case Toggle toggle:
                    toggle.isOn = (bool)Convert(value, typeof(bool));
                    break;
                case InputField field:
                    field.ActivateInputField();
                    field.text = value;
                    field.DeactivateInputField();
                    break;
                default:
                    throw new ArgumentException(path + " is no slider, toggle or input field");
            }
        }

        /// <summary>The engine reports a contact between the colliders of two objects (enter, stay or exit).</summary>
        public static void Touch(string a, string b, ContactPhase phase = ContactPhase.Enter) =>
            Physics.ReportContact(ColliderOf(Find(a)), ColliderOf(Find(b)), phase);

        static Collider ColliderOf(Component c) =>
            c as Collider ?? c.GetComponent<Collider>() ?? c.GetComponentInChildren<Collider>() ?? throw new ArgumentException(c.name + " has no collider");

        /// <summary>The open window and the text of every active Text.</summary>
        public static IEnumerable<string> Show()
        {
            yield return "window: " + (Window.CurWindow == null ? "none" : Window.CurWindow.GetType().Name);
            foreach (Text text in UnityEngine.Object.FindObjectsOfType<Text>().Where(t => t.enabled && t.text != ""))
            {
                yield return $"  {Path(text.transform)}: {text.text}";
            }
        }

        /// <summary>The active component of a type: "Type" is the first, "Type:2" the second.</summary>
        public static Component Find(string spec)
        {
            string[] parts = spec.Split(':');
            Type type = TypeByName(parts[0]);
            int index = parts.Length > 1 ? int.Parse(parts[1]) - 1 : 0;
            // An active one first; a handler wired in the scene may also reach an inactive one (a closed window).
            Component[] found = UnityEngine.Object.FindObjectsOfType(type).Cast<Component>().ToArray();
            if (found.Length == 0)
            {
                found = All(type);
            }
            return index < found.Length ? found[index] : throw new ArgumentException($"no {spec} in the scene");
        }

        /// <summary>Every component of a type in the scene, the inactive ones too.</summary>
        static Component[] All(Type type) => UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.root).Distinct()
            .SelectMany(r => r.GetComponentsInChildren(type, true)).ToArray();

        static Type TypeByName(string name) =>
            new[] { typeof(Window).Assembly, typeof(GameObject).Assembly }
                .SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => (t.Name == name || t.FullName == name) && typeof(Component).IsAssignableFrom(t))
            ?? throw new ArgumentException("unknown type " + name);

        static object Field(object target, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = target?.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(name, flags);
                if (field != null)
                {
                    return field.GetValue(target);
                }
            }
            throw new ArgumentException($"{target?.GetType().Name} has no field {name}");
        }

        static object Convert(string value, Type type)
        {
            try
            {
                return type.IsEnum ? Enum.Parse(type, value, true) : System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException || e is ArgumentException)
            {
                throw new ArgumentException($"{value} is no {type.Name}");
            }
        }

        static string Path(Transform t) => t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
    }
}
