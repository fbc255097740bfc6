// Stand-in for the Input System's UnityEngine.InputSystem.InputAction (+ CallbackContext, phases, types): bindings resolved against the virtual devices StubInput drives.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum InputActionType
    {
        Value = 0,
        Button = 1,
        PassThrough = 2,
    }

    public enum InputActionPhase
    {
        Disabled = 0,
        Waiting = 1,
        Started = 2,
        Performed = 3,
        Canceled = 4,
    }

    public enum InputActionChange
    {
        ActionEnabled,
        ActionDisabled,
        ActionMapEnabled,
        ActionMapDisabled,
        ActionStarted,
        ActionPerformed,
        ActionCanceled,
    }

    [Serializable]
    public sealed class InputAction : ICloneable, IDisposable
    {
        internal readonly List<InputBinding> m_Bindings = new List<InputBinding>();
        internal InputActionMap m_ActionMap;
        private string m_Name;
        private InputActionType m_Type;
        private InputActionPhase m_Phase = InputActionPhase.Disabled;
        private int m_PerformedFrame = -1;
        private int m_StartedFrame = -1;
        private int m_CanceledFrame = -1;
        private double m_StartTime;
        private InputControl m_ActiveControl;

        public InputAction(string name = null, InputActionType type = default(InputActionType), string binding = null,
            string interactions = null, string processors = null, string expectedControlType = null)
        {
            m_Name = name;
            m_Type = type;
            // Interaction and processor strings are only stored, and nothing here applies them.
            // Unity runs them, so there a hold interaction delays performed and an invert
            // processor changes ReadValue.
            this.interactions = interactions;
            this.processors = processors;
            this.expectedControlType = expectedControlType;
            id = Guid.NewGuid();
            if (!string.IsNullOrEmpty(binding))
            {
                m_Bindings.Add(new InputBinding(binding, name, null, processors, interactions));
            }
        }

        public InputAction()
            : this(null)
        {
        }

        public event Action<CallbackContext> started;

        public event Action<CallbackContext> performed;

        public event Action<CallbackContext> canceled;

        public string name => m_Name;

        public Guid id { get; private set; }

        public string expectedControlType { get; set; }

        public string processors { get; private set; }

        public string interactions { get; private set; }

        /// <summary>Enabled = registered with the stand-in's action state (a copy made by Instantiate starts disabled, as in Unity).</summary>
        public bool enabled => InputActionState.IsRegistered(this);

        private bool m_Enabled => InputActionState.IsRegistered(this);

        public void Enable()
        {
            if (m_Enabled)
            {
                return;
            }
            m_Phase = InputActionPhase.Waiting;
            InputActionState.Register(this);
            InputSystem.NotifyActionChange(this, InputActionChange.ActionEnabled);
        }

        public void Disable()
        {
            if (!m_Enabled)
            {
                return;
            }
            InputActionPhase old = m_Phase;
            InputActionState.Unregister(this);
            if (old == InputActionPhase.Started || old == InputActionPhase.Performed)
            {
                m_Phase = InputActionPhase.Canceled;
                Fire(canceled, InputActionPhase.Canceled, m_ActiveControl);
            }
            m_Phase = InputActionPhase.Disabled;
            m_ActiveControl = null;
            InputSystem.NotifyActionChange(this, InputActionChange.ActionDisabled);
        }

        internal void DisableSilently()
        {
            m_Phase = InputActionPhase.Disabled;
            m_ActiveControl = null;
        }

        public void Reset()
        {
            m_Phase = m_Enabled ? InputActionPhase.Waiting : InputActionPhase.Disabled;
            m_ActiveControl = null;
        }

        public void Dispose()
        {
            Disable();
        }

        public InputAction Clone()
        {
            InputAction clone = new InputAction(m_Name, m_Type, null, interactions, processors, expectedControlType);
            clone.m_Bindings.AddRange(m_Bindings);
            return clone;
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public bool IsPressed()
        {
            if (!m_Enabled)
            {
                return false;
            }
            foreach (Entry entry in Entries())
            {
                if (entry.IsActuated())
                {
                    return true;
                }
            }
            return false;
        }

        public bool WasPressedThisFrame()
        {
            if (!m_Enabled)
            {
                return false;
            }
            foreach (Entry entry in Entries())
            {
                if (entry.WasPressedThisFrame())
                {
                    return true;
                }
            }
            return false;
        }

        public TValue ReadValue<TValue>() where TValue : struct
        {
            object value = ReadValueForType(typeof(TValue));
            // An unsupported type gives default, and a float action read as int, double or bool,
            // or a Vector2 read as Vector3, is converted. Unity instead throws
            // InvalidOperationException when the requested type does not match the control's value
            // type.
            return value is TValue typed ? typed : default(TValue);
        }

        public override string ToString()
        {
            string mapName = m_ActionMap != null ? m_ActionMap.name + "/" : "";
            return mapName + (m_Name ?? "<Unnamed>") + "[" + string.Join(",", EffectivePaths()) + "]";
        }

        // ------------------------------------------------------------------ value reading

        internal object ReadValueForType(Type t)
        {
            if (!m_Enabled)
            {
                return null;
            }
            if (t == typeof(float))
            {
                return ReadFloat();
            }
            if (t == typeof(double))
            {
                return (double)ReadFloat();
            }
            if (t == typeof(int))
            {
                return (int)ReadFloat();
            }
            if (t == typeof(bool))
            {
                return IsPressed();
            }
            if (t == typeof(Vector2))
            {
                return ReadVector2();
            }
            if (t == typeof(Vector3))
            {
                Vector2 v = ReadVector2();
                return new Vector3(v.x, v.y, 0f);
            }
            return null;
        }

        private float ReadFloat()
        {
            float best = 0f;
            foreach (Entry entry in Entries())
            {
                float v = entry.ReadFloat();
                if (Math.Abs(v) > Math.Abs(best))
                {
                    best = v;
                }
            }
            return best;
        }

        private Vector2 ReadVector2()
        {
            Vector2 best = Vector2.zero;
            foreach (Entry entry in Entries())
            {
                Vector2 v = entry.ReadVector2();
                if (v.sqrMagnitude > best.sqrMagnitude)
                {
                    best = v;
                }
            }
            return best;
        }

        private IEnumerable<string> EffectivePaths()
        {
            foreach (InputBinding binding in m_Bindings)
            {
                yield return binding.effectivePath;
            }
        }

        // ------------------------------------------------------------------ binding entries

        /// <summary>One way to trigger the action: a plain binding, or a composite (modifier parts must be held; other parts act together).</summary>
        internal sealed class Entry
        {
            public readonly List<InputControl> Main = new List<InputControl>();
            public readonly List<InputControl> Modifiers = new List<InputControl>();
            public readonly Dictionary<string, List<InputControl>> Parts = new Dictionary<string, List<InputControl>>(StringComparer.OrdinalIgnoreCase);
            public string Composite;

            private bool ModifiersHeld()
            {
                foreach (InputControl m in Modifiers)
                {
                    if (!m.IsPressed())
                    {
                        return false;
                    }
                }
                return true;
            }

            public bool IsActuated()
            {
                if (!ModifiersHeld())
                {
                    return false;
                }
                foreach (InputControl c in Main)
                {
                    if (c.IsPressed())
                    {
                        return true;
                    }
                }
                return false;
            }

            public bool WasPressedThisFrame()
            {
                if (!ModifiersHeld())
                {
                    return false;
                }
                foreach (InputControl c in Main)
                {
                    if (ControlWasPressed(c))
                    {
                        return true;
                    }
                }
                return false;
            }

            public bool DependsOn(ButtonControl button)
            {
                foreach (InputControl c in Main)
                {
                    if (ControlDependsOn(c, button))
                    {
                        return true;
                    }
                }
                foreach (InputControl c in Modifiers)
                {
                    if (ControlDependsOn(c, button))
                    {
                        return true;
                    }
                }
                return false;
            }

            public float ReadFloat()
            {
                if (!ModifiersHeld())
                {
                    return 0f;
                }
                if (Composite != null && Composite.IndexOf("axis", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return PartMagnitude("positive") - PartMagnitude("negative");
                }
                float best = 0f;
                foreach (InputControl c in Main)
                {
                    float v;
                    AxisControl axis = c as AxisControl;
                    if (axis != null)
                    {
                        v = axis.ReadValue();
                    }
                    else
                    {
                        v = Math.Max(0f, c.EvaluateMagnitude());
                    }
                    if (Math.Abs(v) > Math.Abs(best))
                    {
                        best = v;
                    }
                }
                return best;
            }

            public Vector2 ReadVector2()
            {
                if (!ModifiersHeld())
                {
                    return Vector2.zero;
                }
                if (Composite != null && (Parts.ContainsKey("up") || Parts.ContainsKey("down") || Parts.ContainsKey("left") || Parts.ContainsKey("right")))
                {
                    // Opposite parts subtract and a diagonal keeps full length, so up and right
                    // held give (1, 1). Unity's 2D vector composite by default normalizes digital
                    // input, giving about (0.707, 0.707).
                    return new Vector2(PartMagnitude("right") - PartMagnitude("left"), PartMagnitude("up") - PartMagnitude("down"));
                }
                foreach (InputControl c in Main)
                {
                    InputControl<Vector2> v2 = c as InputControl<Vector2>;
                    if (v2 != null)
                    {
                        Vector2 v = v2.ReadValue();
                        if (v != Vector2.zero)
                        {
                            return v;
                        }
                    }
                }
                return Vector2.zero;
            }

            private float PartMagnitude(string part)
            {
                List<InputControl> list;
                if (!Parts.TryGetValue(part, out list))
                {
                    return 0f;
                }
                float best = 0f;
                foreach (InputControl c in list)
                {
                    best = Math.Max(best, Math.Max(0f, c.EvaluateMagnitude()));
                }
                return best;
            }

            private static bool ControlWasPressed(InputControl c)
            {
                ButtonControl b = c as ButtonControl;
                if (b != null)
                {
                    return b.wasPressedThisFrame;
                }
                DpadControl d = c as DpadControl;
                if (d != null)
                {
                    foreach (ButtonControl dir in d.Directions())
                    {
                        if (dir.wasPressedThisFrame)
                        {
                            return true;
                        }
                    }
                }
                InputDevice device = c as InputDevice;
                if (device != null)
                {
                    foreach (ButtonControl button in device.AllButtons())
                    {
                        if (button.wasPressedThisFrame)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }

            private static bool ControlDependsOn(InputControl c, ButtonControl button)
            {
                ButtonControl b = c as ButtonControl;
                if (b != null && b.DependsOn(button))
                {
                    return true;
                }
                return IsAncestor(c, button);
            }

            private static bool IsAncestor(InputControl ancestor, InputControl control)
            {
                for (InputControl p = control.parent; p != null; p = p.parent)
                {
                    if (ReferenceEquals(p, ancestor))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        internal List<Entry> Entries()
        {
            List<Entry> entries = new List<Entry>();
            Entry composite = null;
            foreach (InputBinding binding in m_Bindings)
            {
                if (binding.isComposite)
                {
                    composite = new Entry { Composite = binding.effectivePath ?? "" };
                    entries.Add(composite);
                    continue;
                }
                if (binding.isPartOfComposite && composite != null)
                {
                    List<InputControl> resolved = StubInput.ResolvePath(binding.effectivePath);
                    string part = binding.name ?? "";
                    List<InputControl> partList;
                    if (!composite.Parts.TryGetValue(part, out partList))
                    {
                        partList = new List<InputControl>();
                        composite.Parts[part] = partList;
                    }
                    partList.AddRange(resolved);
                    bool modifierComposite = composite.Composite.IndexOf("modifier", StringComparison.OrdinalIgnoreCase) >= 0;
                    if (modifierComposite && part.StartsWith("modifier", StringComparison.OrdinalIgnoreCase))
                    {
                        composite.Modifiers.AddRange(resolved);
                    }
                    else
                    {
                        composite.Main.AddRange(resolved);
                    }
                    continue;
                }
                composite = null;
                Entry entry = new Entry();
                entry.Main.AddRange(StubInput.ResolvePath(binding.effectivePath));
                entries.Add(entry);
            }
            return entries;
        }

        // ------------------------------------------------------------------ callbacks

        internal void OnButtonChanged(ButtonControl button, bool pressed)
        {
            // Started and performed are fired only from this method, which reacts to button
            // changes. Unity also fires performed on a Value action whenever a bound axis or stick
            // moves.
            if (!m_Enabled)
            {
                return;
            }
            bool relevant = false;
            bool actuated = false;
            foreach (Entry entry in Entries())
            {
                if (entry.DependsOn(button))
                {
                    relevant = true;
                }
                if (entry.IsActuated())
                {
                    actuated = true;
                }
            }
            if (!relevant)
            {
                return;
            }
            if (m_Type == InputActionType.PassThrough)
            {
                m_ActiveControl = button;
                m_Phase = InputActionPhase.Performed;
                m_PerformedFrame = StubInput.s_Frame;
                Fire(performed, InputActionPhase.Performed, button);
                if (!actuated)
                {
                    m_Phase = InputActionPhase.Waiting;
                }
                return;
            }
            if (pressed && actuated)
            {
                m_ActiveControl = button;
                if (m_Phase != InputActionPhase.Started && m_Phase != InputActionPhase.Performed)
                {
                    m_StartTime = Time.realtimeSinceStartup;
                    m_StartedFrame = StubInput.s_Frame;
                    m_Phase = InputActionPhase.Started;
                    Fire(started, InputActionPhase.Started, button);
                    m_Phase = InputActionPhase.Performed;
                    m_PerformedFrame = StubInput.s_Frame;
                    Fire(performed, InputActionPhase.Performed, button);
                }
                else if (m_Type == InputActionType.Value)
                {
                    m_PerformedFrame = StubInput.s_Frame;
                    Fire(performed, InputActionPhase.Performed, button);
                }
            }
            else if (!actuated && (m_Phase == InputActionPhase.Started || m_Phase == InputActionPhase.Performed))
            {
                m_Phase = InputActionPhase.Canceled;
                m_CanceledFrame = StubInput.s_Frame;
                Fire(canceled, InputActionPhase.Canceled, button);
                m_Phase = InputActionPhase.Waiting;
                m_ActiveControl = null;
            }
        }

        private void Fire(Action<CallbackContext> handler, InputActionPhase firedPhase, InputControl control)
        {
            CallbackContext context = new CallbackContext(this, control, firedPhase, m_StartTime);
            handler?.Invoke(context);
            if (m_ActionMap != null)
            {
                m_ActionMap.NotifyTriggered(context);
            }
            InputActionChange change = firedPhase == InputActionPhase.Started ? InputActionChange.ActionStarted
                : firedPhase == InputActionPhase.Performed ? InputActionChange.ActionPerformed
                : InputActionChange.ActionCanceled;
            InputSystem.NotifyActionChange(this, change);
        }

        // ------------------------------------------------------------------ CallbackContext

        public struct CallbackContext
        {
            private readonly InputAction m_Action;
            private readonly InputControl m_Control;
            private readonly InputActionPhase m_Phase;
            private readonly double m_Time;
            private readonly double m_StartTime;

            internal CallbackContext(InputAction action, InputControl control, InputActionPhase phase, double startTime)
            {
                m_Action = action;
                m_Control = control;
                m_Phase = phase;
                m_Time = Time.realtimeSinceStartup;
                m_StartTime = startTime;
            }

            public override string ToString()
            {
                return "{ action=" + m_Action + " phase=" + m_Phase + " time=" + m_Time + " control=" + m_Control + " }";
            }
        }
    }

    /// <summary>Registry of enabled actions, told by StubInput when a control changes.</summary>
    internal static class InputActionState
    {
        private static readonly List<InputAction> s_Enabled = new List<InputAction>();
        private static readonly HashSet<InputAction> s_EnabledSet = new HashSet<InputAction>();

        internal static bool IsRegistered(InputAction action)
        {
            return s_EnabledSet.Contains(action);
        }

        internal static void Register(InputAction action)
        {
            if (s_EnabledSet.Add(action))
            {
                s_Enabled.Add(action);
            }
        }

        internal static void Unregister(InputAction action)
        {
            if (s_EnabledSet.Remove(action))
            {
                s_Enabled.Remove(action);
            }
        }

        internal static void OnButtonChanged(ButtonControl button, bool pressed)
        {
            foreach (InputAction action in s_Enabled.ToArray())
            {
                action.OnButtonChanged(button, pressed);
            }
        }

        internal static void Reset()
        {
            InputAction[] all = s_Enabled.ToArray();
            s_Enabled.Clear();
            s_EnabledSet.Clear();
            foreach (InputAction action in all)
            {
                action.DisableSilently();
            }
        }
    }
}
