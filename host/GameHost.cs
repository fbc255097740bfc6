// Does Unity's part: builds the main scene, runs the frames and carries out the typed commands
// (click, call, key, wait, show, quit).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Host
{
    public class GameHost
    {
        public string Root { get; }
        public bool Quit => StubRuntime.QuitRequested;

        GameHost(string root)
        {
            Root = root;
        }

        // Builds the scene with the game folder at root (DynamicScenario/ beside it; SaveData/ and Log/ are written there),
        // opens the title and runs the first frames.
        public static GameHost Start(string root)
        {
            StubRuntime.Reset();
            Application.dataPath = Path.Combine(Path.GetFullPath(root), "Game_Data");
            Application.persistentDataPath = Path.Combine(Path.GetFullPath(root), "Game_Data", "Persistent");
            var host = new GameHost(root);
            SceneBuilder.Build();
            host.Frames(2);
            var title = UnityEngine.Object.FindFirstObjectByType<Utage.UtageUguiTitle>(FindObjectsInactive.Include);
            title.Open();
            host.Wait(0.5f);
            return host;
        }

        public void Frames(int count)
        {
            for (int i = 0; i < count && !Quit; i++)
            {
                StubRuntime.Step();
            }
        }

        // Runs frames for the game time given; the wall clock keeps pace, so that Task.Delay in the game ends too.
        public void Wait(float seconds)
        {
            var start = DateTime.UtcNow;
            int frames = Mathf.CeilToInt(seconds / StubRuntime.FrameTime);
            for (int i = 0; i < frames && !Quit; i++)
            {
                StubRuntime.Step();
                double ahead = (i + 1) * StubRuntime.FrameTime - (DateTime.UtcNow - start).TotalSeconds;
                if (ahead > 0.002)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(ahead));
                }
            }
        }

        public T Find<T>() where T : Component
        {
            return UnityEngine.Object.FindFirstObjectByType<T>(FindObjectsInactive.Include);
        }

        // One typed command; returns what it prints.
        public string Run(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                return "";
            }
            int sp = line.IndexOf(' ');
            string cmd = sp < 0 ? line : line.Substring(0, sp);
            string arg = sp < 0 ? "" : line.Substring(sp + 1).Trim();
            try
            {
                return Run(cmd, arg);
            }
            catch (Exception e)
            {
                return cmd + " failed: " + (e.InnerException ?? e).Message;
            }
        }

        string Run(string cmd, string arg)
        {
            string result = "";
            switch (cmd)
            {
                case "click":
                    result = Click(arg);
                    break;
                case "call":
                    result = Call(arg);
                    break;
                case "key":
                    if (!UnityEngine.InputSystem.StubInput.TryPress(arg))
                    {
                        return "unknown key: " + arg;
                    }
                    break;
                case "wait":
                    if (!float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds))
                    {
                        return "usage: wait SECONDS";
                    }
                    Wait(seconds);
                    return "";
                case "show":
                    return Show();
                case "quit":
                    Application.Quit();
                    return "";
                default:
                    return "unknown command: " + cmd;
            }
            Wait(0.1f);
            return result;
        }

        // A pointer click on the active object of that name, or else on the active button whose own label reads it.
        public string Click(string name)
        {
            var go = FindActive(name) ?? FindByLabel(name);
            if (go == null)
            {
                return "no active object: " + name;
            }
            Press(go);
            return "";
        }

        static void Press(GameObject go)
        {
            var data = new PointerEventData(EventSystem.current);
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerClickHandler);
        }

        // The active button whose own label reads text (an enabled one before a disabled one; the last opened wins).
        static GameObject FindByLabel(string text)
        {
            var found = UnityEngine.Object.FindObjectsByType<UnityEngine.UI.Selectable>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)
                .Where(s => OwnTexts(s).Any(x => x.Trim() == text)).ToList();
            return (found.LastOrDefault(s => s.IsInteractable()) ?? found.LastOrDefault())?.gameObject;
        }

        // The shown texts of a button that are its own (not those of a button inside it).
        static List<string> OwnTexts(UnityEngine.UI.Selectable s)
        {
            return OwnTextParts(s).Select(TextOf).ToList();
        }

        static List<Component> OwnTextParts(UnityEngine.UI.Selectable s)
        {
            return s.GetComponentsInChildren<Component>(false).Where(c => c is TMPro.TMP_Text || c is UnityEngine.UI.Text)
                .Where(c => c.GetComponentInParent<UnityEngine.UI.Selectable>() == s && !string.IsNullOrWhiteSpace(TextOf(c))).ToList();
        }

        // How show names a button: by its label (its text named as a name, such as itemName, else its first text), else
        // by its name.
        static Component LabelPart(UnityEngine.UI.Selectable s)
        {
            var parts = OwnTextParts(s);
            return parts.FirstOrDefault(c => c.name.ToLowerInvariant().Contains("name")) ?? parts.FirstOrDefault();
        }

        static string Label(UnityEngine.UI.Selectable s)
        {
            var part = LabelPart(s);
            return part != null ? TextOf(part).Replace("\n", " ") : s.name;
        }

        // The active object of that name; a path "A/B" narrows it by its parents. The last opened wins.
        public GameObject FindActive(string path)
        {
            string[] parts = path.Split('/');
            GameObject found = null;
            foreach (var t in UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
            {
                if (t.name != parts[parts.Length - 1])
                {
                    continue;
                }
                var p = t.parent;
                bool ok = true;
                for (int i = parts.Length - 2; i >= 0 && ok; i--)
                {
                    while (p != null && p.name != parts[i])
                    {
                        p = p.parent;
                    }
                    ok = p != null;
                    p = p?.parent;
                }
                if (ok)
                {
                    found = t.gameObject;
                }
            }
            return found;
        }

        // What a player's click on the button wired to that handler does: presses the active, interactable button (or
        // toggle) one of whose listeners calls Type.Method on a component of that type (with arg, the one whose listener
        // holds that value or whose label reads it), and nothing else.
        public string Call(string spec)
        {
            int sp = spec.IndexOf(' ');
            string target = sp < 0 ? spec : spec.Substring(0, sp);
            string arg = sp < 0 ? null : spec.Substring(sp + 1).Trim();
            int dot = target.LastIndexOf('.');
            if (dot < 0)
            {
                return "usage: call Type.Method [arg]";
            }
            string typeName = target.Substring(0, dot);
            string methodName = target.Substring(dot + 1);
            var wired = UnityEngine.Object.FindObjectsByType<UnityEngine.UI.Selectable>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)
                .Where(s => s.IsActive() && s.IsInteractable())
                .Where(s => Listeners(s).Any(d => Calls(d, typeName, methodName, arg, OwnTexts(s))))
                .LastOrDefault();
            if (wired == null)
            {
                return "no active button wired to " + spec;
            }
            Press(wired.gameObject);
            return "";
        }

        static readonly FieldInfo ListenersField = typeof(UnityEngine.Events.UnityEventBase).GetField("m_Listeners", BindingFlags.Instance | BindingFlags.NonPublic);

        // The listeners of a button's click or a toggle's change.
        static IEnumerable<Delegate> Listeners(UnityEngine.UI.Selectable s)
        {
            UnityEngine.Events.UnityEventBase e = s is UnityEngine.UI.Button b ? b.onClick : s is UnityEngine.UI.Toggle t ? t.onValueChanged : null;
            return e == null ? Enumerable.Empty<Delegate>() : (List<Delegate>)ListenersField.GetValue(e);
        }

        // Whether a listener calls Type.Method: as its own method on its target, in the body of a lambda on a component
        // (() => OnTapItem(captured)), through a delegate it holds, or as a MethodInfo it invokes on a component it holds
        // (the scene's inspector wiring).
        static bool Calls(Delegate d, string typeName, string methodName, string arg, List<string> labels)
        {
            var held = new List<object>();
            Captured(d.Target, held, 0);
            bool onType = held.OfType<Component>().Any(c => IsType(c.GetType(), typeName));
            if (!onType)
            {
                return held.OfType<Delegate>().Any(x => x != d && Calls(x, typeName, methodName, arg, labels));
            }
            bool calls = d.Method.Name == methodName
                || (d.Method.Name.StartsWith("<") && SceneBuilder.CalledMethods(d.Method).Any(m => m.Name == methodName))
                || held.OfType<MethodInfo>().Any(m => m.Name == methodName);
            if (!calls)
            {
                return held.OfType<Delegate>().Any(x => x != d && Calls(x, typeName, methodName, arg, labels));
            }
            return arg == null || labels.Contains(arg) || held.Any(x => Reads(x, arg));
        }

        static bool IsType(Type t, string name)
        {
            for (; t != null; t = t.BaseType)
            {
                if (t.Name == name || t.FullName == name)
                {
                    return true;
                }
            }
            return false;
        }

        // The delegate's target and what a compiler-made closure holds (its captured values, nested closures and this).
        static void Captured(object o, List<object> held, int depth)
        {
            if (o == null || depth > 3)
            {
                return;
            }
            if (o is object[] array)
            {
                held.AddRange(array.Where(x => x != null));
                return;
            }
            held.Add(o);
            if (!o.GetType().Name.Contains("<>"))
            {
                return;
            }
            foreach (var f in o.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                Captured(f.GetValue(o), held, depth + 1);
            }
        }

        // Whether a held value is arg, or a plain object one of whose public values is (a row's data with its Id).
        static bool Reads(object o, string arg)
        {
            if (o is string || o.GetType().IsPrimitive || o.GetType().IsEnum)
            {
                return System.Convert.ToString(o, CultureInfo.InvariantCulture) == arg;
            }
            if (o is UnityEngine.Object || o is Delegate || o is MemberInfo || o.GetType().Name.Contains("<>"))
            {
                return false;
            }
            return o.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public).Select(f => f.GetValue(o))
                .Concat(o.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(p => p.GetIndexParameters().Length == 0).Select(p => p.GetValue(o)))
                .Any(v => (v is string || (v != null && v.GetType().IsPrimitive)) && System.Convert.ToString(v, CultureInfo.InvariantCulture) == arg);
        }

        // The screen: each open screen and HUD with its texts and enabled buttons (by label; ">" marks the key focus).
        // Each screen shows what lies under it and in no screen inside it; one that is no view shows only when it holds something.
        public string Show()
        {
            var screens = new List<Transform>();
            var shown = new Dictionary<Transform, List<string>>();
            foreach (var t in UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
            {
                if (IsScreen(t))
                {
                    screens.Add(t);
                    shown[t] = new List<string>();
                }
            }
            var buttons = UnityEngine.Object.FindObjectsByType<UnityEngine.UI.Selectable>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)
                .Where(x => x.isActiveAndEnabled && x.IsInteractable()).ToList();
            var labelled = new HashSet<Component>(buttons.Select(LabelPart).Where(x => x != null));
            foreach (var c in UnityEngine.Object.FindObjectsByType<Component>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
            {
                if ((c is TMPro.TMP_Text || c is UnityEngine.UI.Text) && ((Behaviour)c).enabled && !labelled.Contains(c)
                    && !string.IsNullOrEmpty(TextOf(c)) && ScreenOf(c.transform) is Transform screen && shown.ContainsKey(screen))
                {
                    shown[screen].Add(TextOf(c).Replace("\n", " "));
                }
            }
            foreach (var button in buttons)
            {
                if (ScreenOf(button.transform) is Transform screen && shown.ContainsKey(screen))
                {
                    bool focused = EventSystem.current != null && EventSystem.current.currentSelectedGameObject == button.gameObject;
                    shown[screen].Add((focused ? ">(" : "(") + Label(button) + ")");
                }
            }
            var sb = new StringBuilder();
            foreach (var screen in screens.Where(x => shown[x].Count > 0 || x.GetComponent<Utage.UguiView>() != null))
            {
                sb.Append("[").Append(screen.name).Append("]");
                foreach (string x in shown[screen])
                {
                    sb.Append(" ").Append(x);
                }
                sb.AppendLine();
            }
            return sb.ToString();
        }

        static string TextOf(Component c)
        {
            return c is TMPro.TMP_Text t ? t.text : ((UnityEngine.UI.Text)c).text;
        }

        // A screen: an active object carrying a view, the message window, a game part that opens itself (a public Open,
        // Show or ...Show), or a game part at the scene's root.
        static bool IsScreen(Transform t)
        {
            return t.GetComponents<MonoBehaviour>().Any(c => c is Utage.UguiView || c is Utage.AdvUguiMessageWindow
                || ((c.GetType().Assembly == typeof(UserScripts.Slg).Assembly || c.GetType().Assembly == typeof(Utage.UguiView).Assembly)
                    && (t.parent == null || OpensItself(c.GetType()))));
        }

        static bool OpensItself(Type t)
        {
            return t.GetMethods(BindingFlags.Instance | BindingFlags.Public).Any(m => !m.IsSpecialName && m.DeclaringType.Assembly != typeof(GameObject).Assembly
                && (m.Name == "Open" || m.Name.EndsWith("Show")));
        }

        // The nearest screen at or above t.
        static Transform ScreenOf(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                if (IsScreen(t))
                {
                    return t;
                }
            }
            return null;
        }
    }
}
