// Stand-in for the Input System's InputActionMap, InputActionAsset, InputActionReference and InputActionProperty: named collections of InputActions.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public interface IInputActionCollection : IEnumerable<InputAction>
    {
        InputBinding? bindingMask { get; set; }

        bool Contains(InputAction action);

        void Enable();

        void Disable();
    }

    public interface IInputActionCollection2 : IInputActionCollection
    {
        IEnumerable<InputBinding> bindings { get; }

        InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false);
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

        public InputActionAsset asset => m_Asset;

        public bool enabled
        {
            get
            {
                foreach (InputAction action in m_Actions)
                {
                    if (action.enabled)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public InputBinding? bindingMask { get; set; }

        public ReadOnlyArray<InputAction> actions => new ReadOnlyArray<InputAction>(m_Actions.ToArray());

        public ReadOnlyArray<InputBinding> bindings
        {
            get
            {
                List<InputBinding> list = new List<InputBinding>();
                foreach (InputAction action in m_Actions)
                {
                    list.AddRange(action.m_Bindings);
                }
                return new ReadOnlyArray<InputBinding>(list.ToArray());
            }
        }

        IEnumerable<InputBinding> IInputActionCollection2.bindings => bindings;

        public InputAction this[string actionNameOrId]
        {
            get
            {
                InputAction action = FindAction(actionNameOrId);
                if (action == null)
                {
                    throw new KeyNotFoundException("Cannot find action '" + actionNameOrId + "' in map '" + m_Name + "'");
                }
                return action;
            }
        }

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            foreach (InputAction action in m_Actions)
            {
                if (string.Equals(action.name, actionNameOrId, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(action.id.ToString(), actionNameOrId?.Trim('{', '}'), StringComparison.OrdinalIgnoreCase))
                {
                    return action;
                }
            }
            if (throwIfNotFound)
            {
                throw new ArgumentException("No action '" + actionNameOrId + "' in map '" + m_Name + "'", nameof(actionNameOrId));
            }
            return null;
        }

        public InputAction FindAction(Guid id)
        {
            foreach (InputAction action in m_Actions)
            {
                if (action.id == id)
                {
                    return action;
                }
            }
            return null;
        }

        public bool Contains(InputAction action)
        {
            return action != null && m_Actions.Contains(action);
        }

        public void Enable()
        {
            foreach (InputAction action in m_Actions)
            {
                action.Enable();
            }
            InputSystem.NotifyActionChange(this, InputActionChange.ActionMapEnabled);
        }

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

        internal void Rename(string newName)
        {
            m_Name = newName;
        }
    }

    public class InputActionAsset : ScriptableObject, IInputActionCollection2
    {
        public const string Extension = "inputactions";

        internal readonly List<InputActionMap> m_ActionMaps = new List<InputActionMap>();

        public bool enabled
        {
            get
            {
                foreach (InputActionMap map in m_ActionMaps)
                {
                    if (map.enabled)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public InputBinding? bindingMask { get; set; }

        public ReadOnlyArray<InputActionMap> actionMaps => new ReadOnlyArray<InputActionMap>(m_ActionMaps.ToArray());

        public IEnumerable<InputBinding> bindings
        {
            get
            {
                foreach (InputActionMap map in m_ActionMaps)
                {
                    foreach (InputBinding binding in map.bindings)
                    {
                        yield return binding;
                    }
                }
            }
        }

        public InputAction this[string actionNameOrId]
        {
            get
            {
                InputAction action = FindAction(actionNameOrId);
                if (action == null)
                {
                    throw new KeyNotFoundException("Cannot find action '" + actionNameOrId + "' in '" + name + "'");
                }
                return action;
            }
        }

        /// <summary>Finds "Action" in any map or "Map/Action".</summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            if (actionNameOrId != null)
            {
                int slash = actionNameOrId.IndexOf('/');
                if (slash > 0)
                {
                    InputActionMap map = FindActionMap(actionNameOrId.Substring(0, slash));
                    InputAction found = map?.FindAction(actionNameOrId.Substring(slash + 1));
                    if (found != null)
                    {
                        return found;
                    }
                }
                foreach (InputActionMap map in m_ActionMaps)
                {
                    InputAction found = map.FindAction(actionNameOrId);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            if (throwIfNotFound)
            {
                throw new ArgumentException("No action '" + actionNameOrId + "' in '" + name + "'", nameof(actionNameOrId));
            }
            return null;
        }

        public InputAction FindAction(Guid guid)
        {
            foreach (InputActionMap map in m_ActionMaps)
            {
                InputAction found = map.FindAction(guid);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            foreach (InputActionMap map in m_ActionMaps)
            {
                if (string.Equals(map.name, nameOrId, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(map.id.ToString(), nameOrId?.Trim('{', '}'), StringComparison.OrdinalIgnoreCase))
                {
                    return map;
                }
            }
            if (throwIfNotFound)
            {
                throw new ArgumentException("No action map '" + nameOrId + "' in '" + name + "'", nameof(nameOrId));
            }
            return null;
        }

        public InputActionMap FindActionMap(Guid id)
        {
            foreach (InputActionMap map in m_ActionMaps)
            {
                if (map.id == id)
                {
                    return map;
                }
            }
            return null;
        }

        public bool Contains(InputAction action)
        {
            return action != null && action.actionMap != null && m_ActionMaps.Contains(action.actionMap);
        }

        public void Enable()
        {
            foreach (InputActionMap map in m_ActionMaps)
            {
                map.Enable();
            }
        }

        public void Disable()
        {
            foreach (InputActionMap map in m_ActionMaps)
            {
                map.Disable();
            }
        }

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
        private InputActionAsset m_Asset;
        private InputAction m_Action;

        public InputActionAsset asset => m_Asset;

        public InputAction action => m_Action;

        public void Set(InputAction action)
        {
            m_Action = action;
            m_Asset = action?.actionMap?.asset;
        }

        public void Set(InputActionAsset asset, string mapName, string actionName)
        {
            m_Asset = asset;
            m_Action = asset?.FindActionMap(mapName, true).FindAction(actionName, true);
        }

        public InputAction ToInputAction()
        {
            return m_Action;
        }

        public static InputActionReference Create(InputAction action)
        {
            InputActionReference reference = new InputActionReference();
            reference.Set(action);
            return reference;
        }

        public static implicit operator InputAction(InputActionReference reference)
        {
            return reference?.action;
        }

        public override string ToString()
        {
            return m_Action != null ? m_Action.ToString() : base.ToString();
        }
    }

    [Serializable]
    public struct InputActionProperty : IEquatable<InputActionProperty>
    {
        [SerializeField] private bool m_UseReference;
        [SerializeField] private InputAction m_Action;
        [SerializeField] private InputActionReference m_Reference;

        public InputActionProperty(InputAction action)
        {
            m_UseReference = false;
            m_Action = action;
            m_Reference = null;
        }

        public InputActionProperty(InputActionReference reference)
        {
            m_UseReference = true;
            m_Action = null;
            m_Reference = reference;
        }

        public InputAction action => m_UseReference ? (m_Reference != null ? m_Reference.action : null) : m_Action;

        public InputActionReference reference => m_UseReference ? m_Reference : null;

        public bool Equals(InputActionProperty other)
        {
            return ReferenceEquals(action, other.action);
        }

        public override bool Equals(object obj)
        {
            return obj is InputActionProperty other && Equals(other);
        }

        public override int GetHashCode()
        {
            return action != null ? action.GetHashCode() : 0;
        }

        public static bool operator ==(InputActionProperty left, InputActionProperty right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(InputActionProperty left, InputActionProperty right)
        {
            return !left.Equals(right);
        }
    }
}
