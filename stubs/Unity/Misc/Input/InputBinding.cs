// Stand-in for the Input System's UnityEngine.InputSystem.InputBinding and InputControlPath: binding paths and their display strings.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Holds a binding's path, action name, groups, processors, interactions and composite flags,
    /// and compares bindings ignoring case on effective path, action, groups and name.
    /// </summary>
    [Serializable]
    public struct InputBinding : IEquatable<InputBinding>
    {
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

        public string action { get => m_Action; set => m_Action = value; }

        public bool isComposite { get => m_IsComposite; set => m_IsComposite = value; }

        public bool isPartOfComposite { get => m_IsPartOfComposite; set => m_IsPartOfComposite = value; }

        /// <summary>
        /// The override fields have no setter in this stub, so effectivePath is always the
        /// constructor's path, unlike the Input System, whose overridePath can be set.
        /// </summary>
        public string effectivePath => m_OverridePath ?? m_Path;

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

        public override string ToString()
        {
            string prefix = string.IsNullOrEmpty(m_Action) ? "" : m_Action + ":";
            return prefix + effectivePath + (string.IsNullOrEmpty(m_Groups) ? "" : "[" + m_Groups + "]");
        }
    }
}
