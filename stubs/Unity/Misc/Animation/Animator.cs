// Stand-in for Unity's UnityEngine.Animator (+ AnimatorStateInfo, RuntimeAnimatorController, AnimationClip, legacy Animation): parameters and the current state are kept, state time runs with game time; nothing is animated.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorUpdateMode
    {
        UnscaledTime = 2,
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public struct AnimatorStateInfo
    {
        internal int m_FullPath;
        internal int m_Name;
        internal int m_Path;
        internal float m_NormalizedTime;
        internal float m_Length;
        internal float m_Speed;
        internal float m_SpeedMultiplier;
        internal int m_Tag;
        internal bool m_Loop;

        public int fullPathHash => m_FullPath;

        public float normalizedTime => m_NormalizedTime;
    }

    public class Animator : Behaviour
    {
        private const float DefaultStateLength = 1f;

        private sealed class LayerState
        {
            public int StateHash;
            public int FullPathHash;
            public float StartTime;
            public float TimeOffset;
        }

        [SerializeField] private RuntimeAnimatorController m_Controller;
        [SerializeField] private float m_Speed = 1f;
        [SerializeField] private AnimatorUpdateMode m_UpdateMode;
        private readonly Dictionary<int, LayerState> m_Layers = new Dictionary<int, LayerState>();
        private readonly List<string> m_PlayLog = new List<string>();

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set { m_Controller = value; }
        }

        public float speed
        {
            get { return m_Speed; }
            set
            {
                foreach (LayerState layer in m_Layers.Values)
                {
                    layer.TimeOffset = StateTime(layer);
                    layer.StartTime = Now;
                }
                m_Speed = value;
            }
        }

        private float Now => m_UpdateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledTime : Time.time;

        public static int StringToHash(string name)
        {
            if (name == null)
            {
                return 0;
            }
            // FNV-1a: stable across runs (Unity uses CRC32; values are only compared with each other).
            unchecked
            {
                uint hash = 2166136261;
                foreach (char c in name)
                {
                    hash ^= c;
                    hash *= 16777619;
                }
                return (int)hash;
            }
        }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            if (stateName != null)
            {
                m_PlayLog.Add(stateName);
            }
            SetState(StateHashOf(stateName), FullPathOf(stateName), layer, normalizedTime);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            LayerState layer = Layer(layerIndex);
            float t = StateTime(layer);
            // Every state reports a fixed one-second length, speed 1, tag 0 and no looping, unlike
            // Unity, which reads these from the controller's state and clip. So normalizedTime is
            // simply elapsed state seconds times speed and grows without bound.
            return new AnimatorStateInfo
            {
                m_FullPath = layer.FullPathHash,
                m_Name = layer.StateHash,
                m_Path = layer.FullPathHash,
                m_NormalizedTime = t / DefaultStateLength,
                m_Length = DefaultStateLength,
                m_Speed = 1f,
                m_SpeedMultiplier = m_Speed,
                m_Tag = 0,
                m_Loop = false,
            };
        }

        /// <summary>Advances the animator by deltaTime seconds (state time moves on).</summary>
        public void Update(float deltaTime)
        {
            foreach (LayerState layer in m_Layers.Values)
            {
                layer.TimeOffset += deltaTime * m_Speed;
            }
        }

        private LayerState Layer(int layerIndex)
        {
            // Any negative index falls to layer 0 here. In Unity, a layer of -1 passed to Play
            // picks the first layer that holds the named state.
            int index = layerIndex < 0 ? 0 : layerIndex;
            LayerState layer;
            if (!m_Layers.TryGetValue(index, out layer))
            {
                layer = new LayerState { StartTime = Now };
                m_Layers[index] = layer;
            }
            return layer;
        }

        private float StateTime(LayerState layer)
        {
            return layer.TimeOffset + Math.Max(0f, Now - layer.StartTime) * m_Speed;
        }

        private void SetState(int shortHash, int fullHash, int layerIndex, float normalizedTime)
        {
            LayerState layer = Layer(layerIndex);
            bool same = layer.StateHash == shortHash;
            layer.StateHash = shortHash;
            layer.FullPathHash = fullHash;
            if (!float.IsNegativeInfinity(normalizedTime))
            {
                layer.StartTime = Now;
                layer.TimeOffset = normalizedTime * DefaultStateLength;
            }
            else if (!same)
            {
                layer.StartTime = Now;
                layer.TimeOffset = 0f;
            }
        }

        private static int StateHashOf(string stateName)
        {
            if (stateName == null)
            {
                return 0;
            }
            int dot = stateName.LastIndexOf('.');
            return StringToHash(dot >= 0 ? stateName.Substring(dot + 1) : stateName);
        }

        private static int FullPathOf(string stateName)
        {
            if (stateName == null)
            {
                return 0;
            }
            return StringToHash(stateName.IndexOf('.') >= 0 ? stateName : "Base Layer." + stateName);
        }
    }
}
