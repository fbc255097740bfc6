// Stand-in for the Input System's InputActionSetupExtensions and InputActionRebindingExtensions: building actions in code, binding overrides, display strings.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public static class InputActionSetupExtensions
    {
        public static InputActionMap AddActionMap(this InputActionAsset asset, string name)
        {
            if (asset == null)
            {
                throw new ArgumentNullException(nameof(asset));
            }
            InputActionMap map = new InputActionMap(name);
            asset.AddActionMap(map);
            return map;
        }

        public static void AddActionMap(this InputActionAsset asset, InputActionMap map)
        {
            if (asset == null)
            {
                throw new ArgumentNullException(nameof(asset));
            }
            if (map == null)
            {
                throw new ArgumentNullException(nameof(map));
            }
            if (map.m_Asset != null && map.m_Asset != asset)
            {
                throw new InvalidOperationException("Action map '" + map.name + "' already belongs to another asset");
            }
            map.m_Asset = asset;
            if (!asset.m_ActionMaps.Contains(map))
            {
                asset.m_ActionMaps.Add(map);
            }
        }

        public static void RemoveActionMap(this InputActionAsset asset, InputActionMap map)
        {
            if (asset != null && map != null && asset.m_ActionMaps.Remove(map))
            {
                map.m_Asset = null;
            }
        }

        public static void RemoveActionMap(this InputActionAsset asset, string nameOrId)
        {
            RemoveActionMap(asset, asset?.FindActionMap(nameOrId));
        }

        public static InputAction AddAction(this InputActionMap map, string name, InputActionType type = default(InputActionType),
            string binding = null, string interactions = null, string processors = null, string groups = null, string expectedControlLayout = null)
        {
            if (map == null)
            {
                throw new ArgumentNullException(nameof(map));
            }
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Action must have name", nameof(name));
            }
            if (map.FindAction(name) != null)
            {
                throw new InvalidOperationException("Cannot add action with duplicate name '" + name + "' to set '" + map.name + "'");
            }
            InputAction action = new InputAction(name, type, null, interactions, processors, expectedControlLayout);
            action.m_ActionMap = map;
            map.m_Actions.Add(action);
            if (!string.IsNullOrEmpty(binding))
            {
                action.AddBinding(binding, null, null, groups);
            }
            return action;
        }

        public static void RemoveAction(this InputAction action)
        {
            if (action?.actionMap == null)
            {
                return;
            }
            action.Disable();
            action.actionMap.m_Actions.Remove(action);
            action.m_ActionMap = null;
        }

        public static BindingSyntax AddBinding(this InputAction action, string path, string interactions = null, string processors = null, string groups = null)
        {
            return AddBinding(action, new InputBinding(path, action?.name, groups, processors, interactions));
        }

        public static BindingSyntax AddBinding(this InputAction action, InputBinding binding)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            if (binding.id == Guid.Empty)
            {
                binding.id = Guid.NewGuid();
            }
            binding.action = action.name;
            action.m_Bindings.Add(binding);
            return new BindingSyntax(action, action.m_Bindings.Count - 1);
        }

        public static BindingSyntax AddBinding(this InputAction action, InputControl control)
        {
            return AddBinding(action, control?.path);
        }

        public static BindingSyntax AddBinding(this InputActionMap map, string path, InputAction action)
        {
            return AddBinding(action, path);
        }

        public static CompositeSyntax AddCompositeBinding(this InputAction action, string composite, string interactions = null, string processors = null)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            InputBinding binding = new InputBinding(composite, action.name, null, processors, interactions, composite);
            binding.isComposite = true;
            action.m_Bindings.Add(binding);
            return new CompositeSyntax(action, action.m_Bindings.Count - 1);
        }

        public static BindingSyntax ChangeBinding(this InputAction action, int index)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            if (index < 0 || index >= action.m_Bindings.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }
            return new BindingSyntax(action, index);
        }

        public static BindingSyntax ChangeBinding(this InputAction action, InputBinding match)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            for (int i = 0; i < action.m_Bindings.Count; i++)
            {
                if (match.Matches(action.m_Bindings[i]))
                {
                    return new BindingSyntax(action, i);
                }
            }
            return new BindingSyntax(action, -1);
        }

        public static BindingSyntax ChangeBindingWithPath(this InputAction action, string path)
        {
            return ChangeBinding(action, new InputBinding { path = path });
        }

        public static BindingSyntax ChangeCompositeBinding(this InputAction action, string compositeName)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            for (int i = 0; i < action.m_Bindings.Count; i++)
            {
                InputBinding b = action.m_Bindings[i];
                if (b.isComposite && (string.Equals(b.name, compositeName, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(b.path, compositeName, StringComparison.OrdinalIgnoreCase)))
                {
                    return new BindingSyntax(action, i);
                }
            }
            return new BindingSyntax(action, -1);
        }

        public static void Rename(this InputAction action, string newName)
        {
            action?.Rename(newName);
        }

        public struct BindingSyntax
        {
            private readonly InputAction m_Action;
            private readonly int m_Index;

            internal BindingSyntax(InputAction action, int index)
            {
                m_Action = action;
                m_Index = index;
            }

            public bool valid => m_Action != null && m_Index >= 0 && m_Index < m_Action.m_Bindings.Count;

            public int bindingIndex => m_Index;

            public InputBinding binding => valid ? m_Action.m_Bindings[m_Index] : default(InputBinding);

            private BindingSyntax Change(Func<InputBinding, InputBinding> change)
            {
                if (!valid)
                {
                    throw new InvalidOperationException("Accessor is not valid");
                }
                m_Action.m_Bindings[m_Index] = change(m_Action.m_Bindings[m_Index]);
                return this;
            }

            public BindingSyntax WithName(string name)
            {
                return Change(b => { b.name = name; return b; });
            }

            public BindingSyntax WithPath(string path)
            {
                return Change(b => { b.path = path; return b; });
            }

            public BindingSyntax WithGroup(string group)
            {
                return Change(b =>
                {
                    b.groups = string.IsNullOrEmpty(b.groups) ? group : b.groups + InputBinding.Separator + group;
                    return b;
                });
            }

            public BindingSyntax WithGroups(string groups)
            {
                return Change(b =>
                {
                    b.groups = string.IsNullOrEmpty(b.groups) ? groups : b.groups + InputBinding.Separator + groups;
                    return b;
                });
            }

            public BindingSyntax WithInteraction(string interaction)
            {
                return Change(b =>
                {
                    b.interactions = string.IsNullOrEmpty(b.interactions) ? interaction : b.interactions + InputBinding.Separator + interaction;
                    return b;
                });
            }

            public BindingSyntax WithInteractions(string interactions)
            {
                return WithInteraction(interactions);
            }

            public BindingSyntax WithProcessor(string processor)
            {
                return Change(b =>
                {
                    b.processors = string.IsNullOrEmpty(b.processors) ? processor : b.processors + InputBinding.Separator + processor;
                    return b;
                });
            }

            public BindingSyntax WithProcessors(string processors)
            {
                return WithProcessor(processors);
            }

            public BindingSyntax To(InputBinding binding)
            {
                string actionName = m_Action?.name;
                return Change(b => { binding.action = actionName; return binding; });
            }

            public BindingSyntax NextBinding()
            {
                return new BindingSyntax(m_Action, m_Index + 1 < (m_Action?.m_Bindings.Count ?? 0) ? m_Index + 1 : -1);
            }

            public BindingSyntax PreviousBinding()
            {
                return new BindingSyntax(m_Action, m_Index - 1);
            }

            public void Erase()
            {
                if (!valid)
                {
                    return;
                }
                bool composite = m_Action.m_Bindings[m_Index].isComposite;
                m_Action.m_Bindings.RemoveAt(m_Index);
                if (composite)
                {
                    while (m_Index < m_Action.m_Bindings.Count && m_Action.m_Bindings[m_Index].isPartOfComposite)
                    {
                        m_Action.m_Bindings.RemoveAt(m_Index);
                    }
                }
            }
        }

        public struct CompositeSyntax
        {
            private readonly InputAction m_Action;
            private readonly int m_Index;

            internal CompositeSyntax(InputAction action, int index)
            {
                m_Action = action;
                m_Index = index;
            }

            public int bindingIndex => m_Index;

            public CompositeSyntax With(string name, string binding, string groups = null, string processors = null)
            {
                InputBinding part = new InputBinding(binding, m_Action.name, groups, processors, null, name);
                part.isPartOfComposite = true;
                int insertAt = m_Index + 1;
                while (insertAt < m_Action.m_Bindings.Count && m_Action.m_Bindings[insertAt].isPartOfComposite)
                {
                    insertAt++;
                }
                m_Action.m_Bindings.Insert(insertAt, part);
                return this;
            }
        }
    }

    public static class InputActionRebindingExtensions
    {
        public static int GetBindingIndex(this InputAction action, InputBinding bindingMask)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            for (int i = 0; i < action.m_Bindings.Count; i++)
            {
                if (bindingMask.Matches(action.m_Bindings[i]))
                {
                    return i;
                }
            }
            return -1;
        }

        public static int GetBindingIndex(this InputAction action, string group = default(string), string path = default(string))
        {
            return GetBindingIndex(action, new InputBinding { groups = group, path = path });
        }

        public static int GetBindingIndexForControl(this InputAction action, InputControl control)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            for (int i = 0; i < action.m_Bindings.Count; i++)
            {
                if (InputControlPath.Matches(action.m_Bindings[i].effectivePath, control))
                {
                    return i;
                }
            }
            return -1;
        }

        public static string GetBindingDisplayString(this InputAction action, InputBinding.DisplayStringOptions options = default(InputBinding.DisplayStringOptions), string group = null)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            List<string> parts = new List<string>();
            for (int i = 0; i < action.m_Bindings.Count; i++)
            {
                InputBinding b = action.m_Bindings[i];
                if (b.isPartOfComposite)
                {
                    continue;
                }
                if (group != null && !new InputBinding { groups = group }.Matches(b))
                {
                    continue;
                }
                string text = GetBindingDisplayString(action, i, options);
                if (!string.IsNullOrEmpty(text))
                {
                    parts.Add(text);
                }
            }
            return string.Join(" | ", parts);
        }

        public static string GetBindingDisplayString(this InputAction action, InputBinding bindingMask, InputBinding.DisplayStringOptions options = default(InputBinding.DisplayStringOptions))
        {
            int index = GetBindingIndex(action, bindingMask);
            return index < 0 ? string.Empty : GetBindingDisplayString(action, index, options);
        }

        public static string GetBindingDisplayString(this InputAction action, int bindingIndex, InputBinding.DisplayStringOptions options = default(InputBinding.DisplayStringOptions))
        {
            string deviceLayoutName;
            string controlPath;
            return GetBindingDisplayString(action, bindingIndex, out deviceLayoutName, out controlPath, options);
        }

        public static string GetBindingDisplayString(this InputAction action, int bindingIndex, out string deviceLayoutName, out string controlPath,
            InputBinding.DisplayStringOptions options = default(InputBinding.DisplayStringOptions))
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            deviceLayoutName = null;
            controlPath = null;
            if (bindingIndex < 0 || bindingIndex >= action.m_Bindings.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(bindingIndex));
            }
            InputBinding binding = action.m_Bindings[bindingIndex];
            if (binding.isComposite)
            {
                List<string> parts = new List<string>();
                for (int i = bindingIndex + 1; i < action.m_Bindings.Count && action.m_Bindings[i].isPartOfComposite; i++)
                {
                    parts.Add(action.m_Bindings[i].ToDisplayString(options));
                }
                return string.Join("/", parts);
            }
            string path = (options & InputBinding.DisplayStringOptions.IgnoreBindingOverrides) != 0 ? binding.path : binding.effectivePath;
            InputControlPath.ToHumanReadableString(path ?? "", out deviceLayoutName, out controlPath);
            return binding.ToDisplayString(options);
        }

        public static void ApplyBindingOverride(this InputAction action, string newPath, string group = null, string path = null)
        {
            ApplyBindingOverride(action, new InputBinding { overridePath = newPath, groups = group, path = path });
        }

        public static void ApplyBindingOverride(this InputAction action, InputBinding bindingOverride)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            InputBinding mask = new InputBinding { groups = bindingOverride.groups, path = bindingOverride.path, name = bindingOverride.name };
            for (int i = 0; i < action.m_Bindings.Count; i++)
            {
                InputBinding b = action.m_Bindings[i];
                if (b.isComposite)
                {
                    continue;
                }
                if (mask.Matches(b))
                {
                    b.overridePath = bindingOverride.overridePath;
                    b.overrideInteractions = bindingOverride.overrideInteractions;
                    b.overrideProcessors = bindingOverride.overrideProcessors;
                    action.m_Bindings[i] = b;
                }
            }
        }

        public static void ApplyBindingOverride(this InputAction action, int bindingIndex, InputBinding bindingOverride)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            InputBinding b = action.m_Bindings[bindingIndex];
            b.overridePath = bindingOverride.overridePath;
            b.overrideInteractions = bindingOverride.overrideInteractions;
            b.overrideProcessors = bindingOverride.overrideProcessors;
            action.m_Bindings[bindingIndex] = b;
        }

        public static void ApplyBindingOverride(this InputAction action, int bindingIndex, string path)
        {
            ApplyBindingOverride(action, bindingIndex, new InputBinding { overridePath = path });
        }

        public static void RemoveBindingOverride(this InputAction action, int bindingIndex)
        {
            ApplyBindingOverride(action, bindingIndex, default(InputBinding));
        }

        public static void RemoveAllBindingOverrides(this InputAction action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            for (int i = 0; i < action.m_Bindings.Count; i++)
            {
                RemoveBindingOverride(action, i);
            }
        }

        public static void RemoveAllBindingOverrides(this IInputActionCollection2 actions)
        {
            if (actions == null)
            {
                return;
            }
            foreach (InputAction action in actions)
            {
                RemoveAllBindingOverrides(action);
            }
        }
    }
}
