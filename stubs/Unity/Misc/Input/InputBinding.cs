// Stand-in for the Input System's UnityEngine.InputSystem.InputBinding and InputControlPath: binding paths and their display strings.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    [Serializable]
    public struct InputBinding : IEquatable<InputBinding>
    {
        public const char Separator = ';';

        [Flags]
        public enum DisplayStringOptions
        {
            DontUseShortDisplayNames = 1 << 0,
            DontOmitDevice = 1 << 1,
            DontIncludeInteractions = 1 << 2,
            IgnoreBindingOverrides = 1 << 3,
        }

        [SerializeField] private string m_Name;
        [SerializeField] private string m_Id;
        [SerializeField] private string m_Path;
        [SerializeField] private string m_Interactions;
        [SerializeField] private string m_Processors;
        [SerializeField] private string m_Groups;
        [SerializeField] private string m_Action;
        [SerializeField] private bool m_IsComposite;
        [SerializeField] private bool m_IsPartOfComposite;
        private string m_OverridePath;
        private string m_OverrideInteractions;
        private string m_OverrideProcessors;

        public InputBinding(string path, string action = null, string groups = null, string processors = null,
            string interactions = null, string name = null)
        {
            m_Path = path;
            m_Action = action;
            m_Groups = groups;
            m_Processors = processors;
            m_Interactions = interactions;
            m_Name = name;
            m_Id = Guid.NewGuid().ToString();
            m_IsComposite = false;
            m_IsPartOfComposite = false;
            m_OverridePath = null;
            m_OverrideInteractions = null;
            m_OverrideProcessors = null;
        }

        public string name { get => m_Name; set => m_Name = value; }

        public Guid id
        {
            get { return string.IsNullOrEmpty(m_Id) ? Guid.Empty : new Guid(m_Id); }
            set { m_Id = value.ToString(); }
        }

        public string path { get => m_Path; set => m_Path = value; }

        public string overridePath { get => m_OverridePath; set => m_OverridePath = value; }

        public string interactions { get => m_Interactions; set => m_Interactions = value; }

        public string overrideInteractions { get => m_OverrideInteractions; set => m_OverrideInteractions = value; }

        public string processors { get => m_Processors; set => m_Processors = value; }

        public string overrideProcessors { get => m_OverrideProcessors; set => m_OverrideProcessors = value; }

        public string groups { get => m_Groups; set => m_Groups = value; }

        public string action { get => m_Action; set => m_Action = value; }

        public bool isComposite { get => m_IsComposite; set => m_IsComposite = value; }

        public bool isPartOfComposite { get => m_IsPartOfComposite; set => m_IsPartOfComposite = value; }

        public bool hasOverrides => m_OverridePath != null || m_OverrideInteractions != null || m_OverrideProcessors != null;

        public string effectivePath => m_OverridePath ?? m_Path;

        public string effectiveInteractions => m_OverrideInteractions ?? m_Interactions;

        public string effectiveProcessors => m_OverrideProcessors ?? m_Processors;

        public static InputBinding MaskByGroup(string group)
        {
            return new InputBinding { groups = group };
        }

        public static InputBinding MaskByGroups(params string[] groups)
        {
            return new InputBinding { groups = string.Join(Separator.ToString(), groups ?? new string[0]) };
        }

        /// <summary>True if every field set in this (mask) binding matches <paramref name="binding"/>.</summary>
        public bool Matches(InputBinding binding)
        {
            if (m_Path != null && !string.Equals(m_Path, binding.m_Path, StringComparison.OrdinalIgnoreCase)
                && !string.Equals(m_Path, binding.effectivePath, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            if (m_Action != null && !string.Equals(m_Action, binding.m_Action, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            if (m_Name != null && !string.Equals(m_Name, binding.m_Name, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            if (m_Groups != null)
            {
                if (binding.m_Groups == null)
                {
                    return false;
                }
                List<string> theirs = new List<string>(binding.m_Groups.Split(Separator));
                bool any = false;
                foreach (string g in m_Groups.Split(Separator))
                {
                    if (theirs.Exists(t => string.Equals(t, g, StringComparison.OrdinalIgnoreCase)))
                    {
                        any = true;
                    }
                }
                if (!any)
                {
                    return false;
                }
            }
            if (!string.IsNullOrEmpty(m_Id) && m_Path == null && m_Action == null && m_Name == null && m_Groups == null
                && !string.Equals(m_Id, binding.m_Id, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            return true;
        }

        public string ToDisplayString(DisplayStringOptions options = default(DisplayStringOptions), InputControl control = null)
        {
            string p = (options & DisplayStringOptions.IgnoreBindingOverrides) != 0 ? m_Path : effectivePath;
            if (m_IsComposite)
            {
                return "";
            }
            InputControlPath.HumanReadableStringOptions o = InputControlPath.HumanReadableStringOptions.None;
            if ((options & DisplayStringOptions.DontOmitDevice) == 0)
            {
                o |= InputControlPath.HumanReadableStringOptions.OmitDevice;
            }
            if ((options & DisplayStringOptions.DontUseShortDisplayNames) == 0)
            {
                o |= InputControlPath.HumanReadableStringOptions.UseShortNames;
            }
            return InputControlPath.ToHumanReadableString(p, o, control);
        }

        public bool Equals(InputBinding other)
        {
            return string.Equals(effectivePath, other.effectivePath, StringComparison.OrdinalIgnoreCase)
                && string.Equals(m_Action, other.m_Action, StringComparison.OrdinalIgnoreCase)
                && string.Equals(m_Groups, other.m_Groups, StringComparison.OrdinalIgnoreCase)
                && string.Equals(m_Name, other.m_Name, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return obj is InputBinding other && Equals(other);
        }

        public override int GetHashCode()
        {
            return (effectivePath ?? "").ToLowerInvariant().GetHashCode();
        }

        public static bool operator ==(InputBinding left, InputBinding right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(InputBinding left, InputBinding right)
        {
            return !left.Equals(right);
        }

        public override string ToString()
        {
            string prefix = string.IsNullOrEmpty(m_Action) ? "" : m_Action + ":";
            return prefix + effectivePath + (string.IsNullOrEmpty(m_Groups) ? "" : "[" + m_Groups + "]");
        }
    }

    public static class InputControlPath
    {
        public const string Wildcard = "*";
        public const string DoubleWildcard = "**";
        public const char Separator = '/';

        [Flags]
        public enum HumanReadableStringOptions
        {
            None = 0,
            OmitDevice = 1 << 1,
            UseShortNames = 1 << 2,
        }

        /// <summary>"&lt;Keyboard&gt;/escape" -> "Escape [Keyboard]" (or "Escape" with OmitDevice).</summary>
        public static string ToHumanReadableString(string path, HumanReadableStringOptions options = HumanReadableStringOptions.None, InputControl control = null)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }
            string device;
            string rest;
            Split(path, out device, out rest);
            string controlText = null;
            if (control == null)
            {
                List<InputControl> resolved = StubInput.ResolvePath(path);
                if (resolved.Count > 0)
                {
                    control = resolved[0];
                }
            }
            if (control != null)
            {
                if ((options & HumanReadableStringOptions.UseShortNames) != 0 && !string.IsNullOrEmpty(control.shortDisplayName))
                {
                    controlText = control.shortDisplayName;
                }
                else
                {
                    controlText = control.displayName;
                }
                if (control.parent != null && !(control.parent is InputDevice) && control.parent.displayName != null)
                {
                    controlText = control.parent.displayName + " " + controlText;
                }
            }
            if (controlText == null)
            {
                string[] parts = rest.Split(Separator);
                List<string> words = new List<string>();
                foreach (string part in parts)
                {
                    if (part.Length > 0)
                    {
                        words.Add(StubInput.Humanize(part.Trim('{', '}')));
                    }
                }
                controlText = string.Join(" ", words);
            }
            if ((options & HumanReadableStringOptions.OmitDevice) != 0 || string.IsNullOrEmpty(device) || device == Wildcard)
            {
                return controlText;
            }
            return controlText + " [" + device + "]";
        }

        public static string ToHumanReadableString(string path, out string deviceLayoutName, out string controlPath,
            HumanReadableStringOptions options = HumanReadableStringOptions.None, InputControl control = null)
        {
            Split(path ?? "", out deviceLayoutName, out controlPath);
            return ToHumanReadableString(path, options, control);
        }

        public static string TryGetDeviceLayout(string path)
        {
            string device;
            string rest;
            Split(path ?? "", out device, out rest);
            return string.IsNullOrEmpty(device) ? null : device;
        }

        public static string TryGetControlLayout(string path)
        {
            List<InputControl> resolved = StubInput.ResolvePath(path);
            return resolved.Count > 0 ? resolved[0].layout : null;
        }

        public static bool Matches(string expected, InputControl control)
        {
            if (control == null)
            {
                return false;
            }
            foreach (InputControl c in StubInput.ResolvePath(expected))
            {
                if (ReferenceEquals(c, control))
                {
                    return true;
                }
            }
            return false;
        }

        public static InputControl TryFindControl(InputControl control, string path, int indexInPath = 0)
        {
            if (control == null)
            {
                return null;
            }
            foreach (InputControl c in StubInput.ResolvePath(path))
            {
                if (ReferenceEquals(c.device, control.device) || ReferenceEquals(c, control))
                {
                    return c;
                }
            }
            return control.TryGetChildControl(path);
        }

        private static void Split(string path, out string device, out string rest)
        {
            device = null;
            rest = path;
            if (path.StartsWith("<", StringComparison.Ordinal))
            {
                int close = path.IndexOf('>');
                if (close > 0)
                {
                    device = path.Substring(1, close - 1);
                    rest = path.Substring(close + 1).TrimStart(Separator);
                }
                return;
            }
            string trimmed = path.TrimStart(Separator);
            int slash = trimmed.IndexOf(Separator);
            if (slash > 0)
            {
                device = trimmed.Substring(0, slash);
                rest = trimmed.Substring(slash + 1);
            }
        }
    }
}
