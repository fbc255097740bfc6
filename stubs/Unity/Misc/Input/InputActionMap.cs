// Stand-in for the Input System's InputActionMap, InputActionAsset, InputActionReference and InputActionProperty: named collections of InputActions.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Keeps actions in maps and maps in an asset; a map's Disable disables each action and reports
    /// the change through InputSystem, and the asset enumerates the actions of all its maps.
    /// </summary>
    public interface IInputActionCollection : IEnumerable<InputAction>
    {
    }

    public interface IInputActionCollection2 : IInputActionCollection
    {
    }

    [Serializable]
    public sealed class InputActionMap : IInputActionCollection2, IDisposable, ICloneable
    {
        internal readonly List<InputAction> m_Actions = new List<InputAction>();
        internal InputActionAsset m_Asset;
        private string m_Name;

        public InputActionMap()
            : this(null)
        {
        }

        public InputActionMap(string name)
        {
            m_Name = name;
            id = Guid.NewGuid();
        }

        public event Action<InputAction.CallbackContext> actionTriggered;

        public string name => m_Name;

        public Guid id { get; private set; }

        public void Disable()
        {
            foreach (InputAction action in m_Actions)
            {
                action.Disable();
            }
            InputSystem.NotifyActionChange(this, InputActionChange.ActionMapDisabled);
        }

        public InputActionMap Clone()
        {
            InputActionMap clone = new InputActionMap(m_Name);
            foreach (InputAction action in m_Actions)
            {
                InputAction copy = action.Clone();
                copy.m_ActionMap = clone;
                clone.m_Actions.Add(copy);
            }
            return clone;
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public void Dispose()
        {
            Disable();
        }

        public IEnumerator<InputAction> GetEnumerator()
        {
            return ((IEnumerable<InputAction>)m_Actions.ToArray()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override string ToString()
        {
            return (m_Asset != null ? m_Asset.name + ":" : "") + (m_Name ?? "<Unnamed Action Map>");
        }

        internal void NotifyTriggered(InputAction.CallbackContext context)
        {
            actionTriggered?.Invoke(context);
        }
    }

    public class InputActionAsset : ScriptableObject, IInputActionCollection2
    {
        internal readonly List<InputActionMap> m_ActionMaps = new List<InputActionMap>();

        public IEnumerator<InputAction> GetEnumerator()
        {
            List<InputAction> all = new List<InputAction>();
            foreach (InputActionMap map in m_ActionMaps)
            {
                all.AddRange(map.m_Actions);
            }
            return all.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class InputActionReference : ScriptableObject
    {
        /// <summary>
        /// No code here assigns m_Action, so action is always null in this stub, whereas the Input
        /// System's InputActionReference looks its action up in the referenced asset.
        /// </summary>
        private InputAction m_Action;

        public InputAction action => m_Action;

        public override string ToString()
        {
            return m_Action != null ? m_Action.ToString() : base.ToString();
        }
    }
}
