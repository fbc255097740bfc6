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
                    Wait(float.Parse(arg, CultureInfo.InvariantCulture));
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

        public string Click(string name)
        {
            var go = FindActive(name);
            if (go == null)
            {
                return "no active object: " + name;
            }
            var data = new PointerEventData(EventSystem.current);
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerClickHandler);
            return "";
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

        // A button's inspector-wired handler: Type.Method on the active component of that type (any one if none is active).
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
            var comps = UnityEngine.Object.FindObjectsByType<MonoBehaviour>(FindObjectsInactive.Include, FindObjectsSortMode.None)
                .Where(c => c.GetType().Name == typeName || c.GetType().FullName == typeName).ToList();
            var comp = comps.LastOrDefault(c => c.isActiveAndEnabled) ?? comps.FirstOrDefault();
            if (comp == null)
            {
                return "no component: " + typeName;
            }
            var methods = comp.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(m => m.Name == methodName && m.GetParameters().Length == (arg == null ? 0 : 1)).ToList();
            if (methods.Count == 0)
            {
                return "no method: " + target;
            }
            var method = methods[0];
            object[] args = arg == null ? null : new[] { Convert(arg, method.GetParameters()[0].ParameterType) };
            method.Invoke(comp, args);
            return "";
        }

        static object Convert(string s, Type t)
        {
            if (t == typeof(string))
            {
                return s;
            }
            if (t.IsEnum)
            {
                return Enum.Parse(t, s, true);
            }
            return System.Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
        }

        // The screen: each open view with the texts and buttons shown in it.
        public string Show()
        {
            var sb = new StringBuilder();
            foreach (var view in UnityEngine.Object.FindObjectsByType<Utage.UguiView>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
            {
                sb.Append("[").Append(view.name).Append("]");
                var texts = view.GetComponentsInChildren<TMPro.TMP_Text>(false).Select(x => x.text)
                    .Concat(view.GetComponentsInChildren<UnityEngine.UI.Text>(false).Select(x => x.text))
                    .Where(x => !string.IsNullOrEmpty(x));
                foreach (var text in texts)
                {
                    sb.Append(" ").Append(text.Replace("\n", " "));
                }
                foreach (var button in view.GetComponentsInChildren<UnityEngine.UI.Selectable>(false).Where(x => x.IsInteractable()))
                {
                    sb.Append(" (").Append(button.name).Append(")");
                }
                sb.AppendLine();
            }
            var ui = UnityEngine.Object.FindFirstObjectByType<Utage.AdvUguiManager>();
            if (ui != null)
            {
                foreach (var text in ui.GetComponentsInChildren<TMPro.TMP_Text>(false).Where(x => !string.IsNullOrEmpty(x.text)))
                {
                    sb.Append("<").Append(text.transform.parent != null ? text.transform.parent.name : "").Append("> ").AppendLine(text.text);
                }
            }
            return sb.ToString();
        }
    }
}
