// Stand-in for the Unity player: its loop (Awake, OnValidate, Start, Update, coroutines), Time, Application, Debug,
// JsonUtility, and a console in place of the mouse, keyboard and screen:
//   click PATH        invokes the onClick of an active, interactable Button
//   type PATH TEXT    sets the text of a TMP_InputField
//   look              prints the active objects with their texts, fields, buttons and fill amounts
// PATH is an object's name, or its names from the root joined by '/', as far as needed to tell it apart (names
// between may be left out).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading;

namespace UnityEngine
{
    public static class Engine
    {
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static bool loaded;
        private static int frame;
        private static DateTime lastFrame;
        internal static bool changed;

        public static bool HasQuit { get; internal set; }

        /// <summary>Destroys every object, so that a new scene can be built.</summary>
        public static void Reset()
        {
            loaded = false;
            foreach (var root in GameObject.all.Where(g => g.parent == null).ToList()) Object.Destroy(root);
            coroutines.Clear();
            HasQuit = false;
        }

        /// <summary>Loads the objects built so far, their fields set: OnValidate, as the editor calls it, then Awake.</summary>
        public static void Load()
        {
            foreach (var component in GameObject.all.SelectMany(g => g.components).ToList()) Call(component, "OnValidate");
            loaded = true;
            foreach (var root in GameObject.all.Where(g => g.parent == null).ToList()) Awaken(root);
            lastFrame = DateTime.UtcNow;
        }

        public static void Frame()
        {
            frame++;
            var now = DateTime.UtcNow;
            Time.deltaTime = (float)(now - lastFrame).TotalSeconds;
            lastFrame = now;

            var behaviours = GameObject.all.SelectMany(g => g.components).OfType<MonoBehaviour>().ToList();
            foreach (var behaviour in behaviours.Where(b => !b.started && Active(b)))
            {
                behaviour.started = true;
                Call(behaviour, "Start");
            }
            foreach (var behaviour in behaviours.Where(Active)) Call(behaviour, "Update");
            foreach (var coroutine in coroutines.Where(c => c.step != frame).ToList()) Step(coroutine);
        }

        /// <summary>Runs frames at Application.targetFrameRate until Application.Quit, reading commands beside the loop.</summary>
        public static void Run(TextReader input)
        {
            var commands = new ConcurrentQueue<string>();
            new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null) commands.Enqueue(line);
            }) { IsBackground = true }.Start();

            while (!HasQuit)
            {
                var start = DateTime.UtcNow;
                while (commands.TryDequeue(out var command)) Command(command);
                Frame();
                if (changed) Look();
                int frameTime = 1000 / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
                Thread.Sleep(Math.Max(0, frameTime - (int)(DateTime.UtcNow - start).TotalMilliseconds));
            }
        }

        public static void Command(string line)
        {
            var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            var found = words.Length > 1 ? Find(words[1]) : Array.Empty<GameObject>();
            if (words.Length == 0 || (words[0] != "look" && found.Length != 1))
            {
                Console.WriteLine(found.Length > 1
                    ? "Which one? " + string.Join(", ", found.Select(g => g.Path))
                    : "No such object. Commands: click PATH, type PATH TEXT, look");
                return;
            }
            if (words[0] == "click" && found[0].GetComponent<UI.Button>() is UI.Button button && button.interactable)
                button.onClick.Invoke();
            else if (words[0] == "type" && found[0].GetComponent<TMPro.TMP_InputField>() is TMPro.TMP_InputField field)
                field.text = words.Length > 2 ? words[2] : "";
            else if (words[0] != "look")
                Console.WriteLine($"Can't {words[0]} {words[1]}.");
            Look();
        }

        /// <summary>The objects of the path's last name whose parents hold its other names, in order.</summary>
        public static GameObject[] Find(string path, bool includeInactive = false) =>
            GameObject.all.Where(g => (includeInactive || g.activeInHierarchy) && Matches(g, path.Split('/'))).ToArray();

        private static bool Matches(GameObject gameObject, string[] names)
        {
            int left = names.Length - 1;
            if (gameObject.name != names[left]) return false;
            for (var parent = gameObject.parent; parent != null && left > 0; parent = parent.parent)
                if (parent.name == names[left - 1]) left--;
            return left == 0;
        }

        public static void Look()
        {
            changed = false;
            Console.WriteLine("----");
            foreach (var root in GameObject.all.Where(g => g.parent == null)) Print(root, "");
        }

        private static void Print(GameObject gameObject, string indent)
        {
            if (!gameObject.activeInHierarchy) return;
            var shown = gameObject.components.Select(c => c switch
            {
                TMPro.TMP_Text text => $"\"{text.text}\"",
                TMPro.TMP_InputField field => $"[{field.text}]",
                UI.Button button => button.interactable ? "(button)" : "(button, not interactable)",
                UI.Image image => $"{image.fillAmount:P0}",
                _ => null
            }).Where(s => s != null);
            Console.WriteLine(indent + string.Join(" ", shown.Prepend(gameObject.name)));
            foreach (var child in gameObject.children) Print(child, indent + "  ");
        }

        internal static void Awaken(GameObject gameObject)
        {
            if (!loaded) return;
            foreach (var g in gameObject.Tree().ToList())
                foreach (var component in g.components.Where(c => !c.awoken).ToList())
                {
                    if (!g.activeInHierarchy) break;
                    component.awoken = true;
                    Call(component, "Awake");
                }
        }

        internal static void Call(Component component, string method)
        {
            for (var type = component.GetType(); type != null; type = type.BaseType)
            {
                var info = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                if (info == null) continue;
                try
                {
                    if (info.Invoke(component, null) is IEnumerator routine) Start((MonoBehaviour)component, routine);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogError(e.InnerException);
                }
                return;
            }
        }

        private static bool Active(Component component) => !component.destroyed && component.gameObject.activeInHierarchy;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        internal static void Stop(Predicate<Coroutine> which) => coroutines.RemoveAll(which);

        internal static void StopInactive() => Stop(c => !Active(c.owner));

        private static void Step(Coroutine coroutine)
        {
            coroutine.step = frame;
            try
            {
                // A yielded Coroutine is a YieldInstruction whose Waiting stays false. So yield
                // return of another coroutine resumes on the next step without waiting for it to
                // end, unlike Unity, which resumes only when the inner coroutine finishes.
                if (coroutine.wait is YieldInstruction instruction && instruction.Waiting) return;
                if (coroutine.routine.MoveNext())
                {
                    coroutine.wait = coroutine.routine.Current;
                    return;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            coroutines.Remove(coroutine);
        }
    }

    public class YieldInstruction
    {
        internal virtual bool Waiting => false;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object wait;
        internal int step;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        private readonly DateTime until;

        public WaitForSeconds(float seconds)
        {
            until = DateTime.UtcNow.AddSeconds(seconds);
        }

        internal override bool Waiting => DateTime.UtcNow < until;
    }

    public sealed class WaitUntil : YieldInstruction
    {
        private readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        internal override bool Waiting => !predicate();
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; }

        public static void Quit() => Engine.HasQuit = true;
    }

    public static class Debug
    {
        /// <summary>
        /// Log and LogError write to standard output, unlike Unity, which sends them to its player
        /// log. LogError only adds a prefix to the message.
        /// </summary>
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogError(object message) => Console.WriteLine($"Error: {message}");
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Fills public fields and public properties by System.Text.Json rules, unlike Unity's
        /// JsonUtility, which also fills private fields marked SerializeField and never sets
        /// properties.
        /// </summary>
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { IncludeFields = true });
    }
}
