// Stand-in for the Input System's InputActionSetupExtensions and InputActionRebindingExtensions: building actions in code, binding overrides, display strings.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Builds an action's binding list in code: AddBinding appends a binding tagged with the
    /// action's name and returns its index, while AddCompositeBinding appends a composite head
    /// whose With calls insert each part after the parts already under that head.
    /// </summary>
    public static class InputActionSetupExtensions
    {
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

        /// <summary>
        /// This struct only stores the action and index, whereas the Input System's BindingSyntax
        /// also offers chaining methods such as WithGroup and WithProcessor.
        /// </summary>
        public struct BindingSyntax
        {
            private readonly InputAction m_Action;
            private readonly int m_Index;

            internal BindingSyntax(InputAction action, int index)
            {
                m_Action = action;
                m_Index = index;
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
}
