// Stand-in for Unity's UnityEngine.Animator (+ AnimatorStateInfo, RuntimeAnimatorController, AnimationClip, legacy Animation): parameters and the current state are kept, state time runs with game time; nothing is animated.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorUpdateMode
    {
        Normal = 0,
        AnimatePhysics = 1,
        UnscaledTime = 2,
        Fixed = 1,
    }

    public enum AnimatorCullingMode
    {
        AlwaysAnimate = 0,
        CullUpdateTransforms = 1,
        CullCompletely = 2,
    }

    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9,
    }

    public enum PlayMode
    {
        StopSameLayer = 0,
        StopAll = 4,
    }

    public class AnimationClip : Object
    {
        public float length { get; set; } = 1f;

        public float frameRate { get; set; } = 60f;

        public WrapMode wrapMode { get; set; }

        public bool legacy { get; set; }

        public bool empty => false;

        public bool isLooping { get; set; }

        public Bounds localBounds { get; set; }
    }

    public class RuntimeAnimatorController : Object
    {
        private AnimationClip[] m_Clips = new AnimationClip[0];

        public AnimationClip[] animationClips
        {
            get { return m_Clips; }
            set { m_Clips = value ?? new AnimationClip[0]; }
        }
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        private readonly Dictionary<string, AnimationClip> m_Overrides = new Dictionary<string, AnimationClip>();

        public AnimatorOverrideController()
        {
        }

        public AnimatorOverrideController(RuntimeAnimatorController controller)
        {
            runtimeAnimatorController = controller;
        }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public int overridesCount => m_Overrides.Count;

        public AnimationClip this[string name]
        {
            get
            {
                AnimationClip clip;
                return m_Overrides.TryGetValue(name, out clip) ? clip : null;
            }
            set { m_Overrides[name] = value; }
        }

        public AnimationClip this[AnimationClip clip]
        {
            get { return clip != null ? this[clip.name] : null; }
            set
            {
                if (clip != null)
                {
                    this[clip.name] = value;
                }
            }
        }
    }

    public sealed class AnimatorControllerParameter
    {
        public string name { get; set; }

        public int nameHash => Animator.StringToHash(name);

        public AnimatorControllerParameterType type { get; set; }

        public float defaultFloat { get; set; }

        public int defaultInt { get; set; }

        public bool defaultBool { get; set; }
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

        public int nameHash => m_Path;

        public int shortNameHash => m_Name;

        public float normalizedTime => m_NormalizedTime;

        public float length => m_Length;

        public float speed => m_Speed;

        public float speedMultiplier => m_SpeedMultiplier;

        public int tagHash => m_Tag;

        public bool loop => m_Loop;

        public bool IsName(string name)
        {
            int hash = Animator.StringToHash(name);
            return hash == m_FullPath || hash == m_Name || hash == m_Path;
        }

        public bool IsTag(string tag)
        {
            return Animator.StringToHash(tag) == m_Tag;
        }
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }

        public float weight { get; internal set; }
    }

    public struct AnimatorTransitionInfo
    {
        public int fullPathHash => 0;

        public int nameHash => 0;

        public int userNameHash => 0;

        public float duration => 0f;

        public float normalizedTime => 0f;

        public bool anyState => false;

        public bool IsName(string name)
        {
            return false;
        }

        public bool IsUserName(string name)
        {
            return false;
        }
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
            public float Weight = 1f;
        }

        [SerializeField] private RuntimeAnimatorController m_Controller;
        [SerializeField] private float m_Speed = 1f;
        [SerializeField] private AnimatorUpdateMode m_UpdateMode;
        [SerializeField] private AnimatorCullingMode m_CullingMode;
        [SerializeField] private bool m_ApplyRootMotion;

        private readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        private readonly Dictionary<int, int> m_Ints = new Dictionary<int, int>();
        private readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        private readonly HashSet<int> m_Triggers = new HashSet<int>();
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

        public AnimatorUpdateMode updateMode
        {
            get { return m_UpdateMode; }
            set { m_UpdateMode = value; }
        }

        public AnimatorCullingMode cullingMode
        {
            get { return m_CullingMode; }
            set { m_CullingMode = value; }
        }

        public bool applyRootMotion
        {
            get { return m_ApplyRootMotion; }
            set { m_ApplyRootMotion = value; }
        }

        public bool keepAnimatorStateOnDisable { get; set; }

        public bool writeDefaultValuesOnDisable { get; set; }

        public bool fireEvents { get; set; } = true;

        public bool logWarnings { get; set; } = true;

        public bool stabilizeFeet { get; set; }

        public float playbackTime { get; set; }

        public bool isInitialized => m_Controller != null;

        public bool hasBoundPlayables => m_Controller != null;

        public bool isHuman => false;

        public bool hasRootMotion => false;

        public bool isOptimizable => false;

        public int layerCount => 1;

        public int parameterCount => m_Floats.Count + m_Ints.Count + m_Bools.Count;

        public AnimatorControllerParameter[] parameters => new AnimatorControllerParameter[0];

        public Vector3 deltaPosition => Vector3.zero;

        public Quaternion deltaRotation => Quaternion.identity;

        public Vector3 velocity => Vector3.zero;

        public Vector3 angularVelocity => Vector3.zero;

        /// <summary>States passed to Play/CrossFade (stand-in observation point).</summary>
        public IReadOnlyList<string> playedStates => m_PlayLog;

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

        // ------------------------------------------------------------------ parameters

        public void SetFloat(string name, float value) { m_Floats[StringToHash(name)] = value; }
        public void SetFloat(int id, float value) { m_Floats[id] = value; }
        public void SetFloat(string name, float value, float dampTime, float deltaTime) { SetFloat(name, value); }
        public void SetFloat(int id, float value, float dampTime, float deltaTime) { SetFloat(id, value); }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        public float GetFloat(int id) { return m_Floats.TryGetValue(id, out float v) ? v : 0f; }

        public void SetInteger(string name, int value) { m_Ints[StringToHash(name)] = value; }
        public void SetInteger(int id, int value) { m_Ints[id] = value; }
        public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
        public int GetInteger(int id) { return m_Ints.TryGetValue(id, out int v) ? v : 0; }

        public void SetBool(string name, bool value) { m_Bools[StringToHash(name)] = value; }
        public void SetBool(int id, bool value) { m_Bools[id] = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { return m_Bools.TryGetValue(id, out bool v) && v; }

        public void SetTrigger(string name) { m_Triggers.Add(StringToHash(name)); }
        public void SetTrigger(int id) { m_Triggers.Add(id); }
        public void ResetTrigger(string name) { m_Triggers.Remove(StringToHash(name)); }
        public void ResetTrigger(int id) { m_Triggers.Remove(id); }

        /// <summary>Stand-in observation point (not Unity API): whether a trigger is set and not yet reset.</summary>
        public bool IsTriggerSet(string name) { return m_Triggers.Contains(StringToHash(name)); }

        public bool IsParameterControlledByCurve(string name) { return false; }
        public bool IsParameterControlledByCurve(int id) { return false; }

        // ------------------------------------------------------------------ states

        public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
        public void Play(string stateName, int layer) { Play(stateName, layer, float.NegativeInfinity); }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            if (stateName != null)
            {
                m_PlayLog.Add(stateName);
            }
            SetState(StateHashOf(stateName), FullPathOf(stateName), layer, normalizedTime);
        }

        public void Play(int stateNameHash) { Play(stateNameHash, -1, float.NegativeInfinity); }
        public void Play(int stateNameHash, int layer) { Play(stateNameHash, layer, float.NegativeInfinity); }

        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            SetState(stateNameHash, stateNameHash, layer, normalizedTime);
        }

        public void PlayInFixedTime(string stateName, int layer = -1, float fixedTime = float.NegativeInfinity)
        {
            Play(stateName, layer, float.IsNegativeInfinity(fixedTime) ? fixedTime : fixedTime / DefaultStateLength);
        }

        public void PlayInFixedTime(int stateNameHash, int layer = -1, float fixedTime = float.NegativeInfinity)
        {
            Play(stateNameHash, layer, float.IsNegativeInfinity(fixedTime) ? fixedTime : fixedTime / DefaultStateLength);
        }

        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity, float normalizedTransitionTime = 0f)
        {
            Play(stateName, layer, normalizedTimeOffset);
        }

        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = 0f, float normalizedTransitionTime = 0f)
        {
            Play(stateHashName, layer, normalizedTimeOffset);
        }

        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f, float normalizedTransitionTime = 0f)
        {
            Play(stateName, layer, fixedTimeOffset / DefaultStateLength);
        }

        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f, float normalizedTransitionTime = 0f)
        {
            Play(stateHashName, layer, fixedTimeOffset / DefaultStateLength);
        }

        public bool HasState(int layerIndex, int stateID)
        {
            return true;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            LayerState layer = Layer(layerIndex);
            float t = StateTime(layer);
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

        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo();
        }

        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex)
        {
            return new AnimatorTransitionInfo();
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            return new AnimatorClipInfo[0];
        }

        public AnimatorClipInfo[] GetNextAnimatorClipInfo(int layerIndex)
        {
            return new AnimatorClipInfo[0];
        }

        public int GetCurrentAnimatorClipInfoCount(int layerIndex)
        {
            return 0;
        }

        public bool IsInTransition(int layerIndex)
        {
            return false;
        }

        public string GetLayerName(int layerIndex)
        {
            return layerIndex == 0 ? "Base Layer" : "Layer " + layerIndex;
        }

        public int GetLayerIndex(string layerName)
        {
            return layerName == "Base Layer" ? 0 : -1;
        }

        public float GetLayerWeight(int layerIndex)
        {
            return layerIndex == 0 ? 1f : Layer(layerIndex).Weight;
        }

        public void SetLayerWeight(int layerIndex, float weight)
        {
            Layer(layerIndex).Weight = weight;
        }

        public AnimatorControllerParameter GetParameter(int index)
        {
            throw new IndexOutOfRangeException("Index must be between 0 and " + parameterCount);
        }

        /// <summary>Advances the animator by deltaTime seconds (state time moves on).</summary>
        public void Update(float deltaTime)
        {
            foreach (LayerState layer in m_Layers.Values)
            {
                layer.TimeOffset += deltaTime * m_Speed;
            }
        }

        public void Rebind()
        {
            m_Layers.Clear();
            m_Triggers.Clear();
        }

        public void WriteDefaultValues()
        {
        }

        public void StartPlayback()
        {
        }

        public void StopPlayback()
        {
        }

        public void StartRecording(int frameCount)
        {
        }

        public void StopRecording()
        {
        }

        private LayerState Layer(int layerIndex)
        {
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

    public sealed class AnimationState
    {
        public AnimationClip clip { get; internal set; }

        public string name { get; set; }

        public bool enabled { get; set; }

        public float weight { get; set; } = 1f;

        public WrapMode wrapMode { get; set; }

        public float time { get; set; }

        public float normalizedTime { get; set; }

        public float speed { get; set; } = 1f;

        public float normalizedSpeed { get; set; } = 1f;

        public float length => clip != null ? clip.length : 0f;

        public int layer { get; set; }
    }

    /// <summary>Legacy Animation component: plays clips by name, a clip is "playing" for its length.</summary>
    public sealed class Animation : Behaviour, IEnumerable
    {
        [SerializeField] private AnimationClip m_Clip;
        [SerializeField] private bool m_PlayAutomatically = true;
        [SerializeField] private WrapMode m_WrapMode;
        private readonly List<AnimationState> m_States = new List<AnimationState>();
        private AnimationState m_Playing;
        private float m_PlayStart;

        public AnimationClip clip
        {
            get { return m_Clip; }
            set { m_Clip = value; }
        }

        public bool playAutomatically
        {
            get { return m_PlayAutomatically; }
            set { m_PlayAutomatically = value; }
        }

        public WrapMode wrapMode
        {
            get { return m_WrapMode; }
            set { m_WrapMode = value; }
        }

        public bool animatePhysics { get; set; }

        public AnimationCullingType cullingType { get; set; }

        public bool isPlaying
        {
            get
            {
                if (m_Playing == null)
                {
                    return false;
                }
                if (m_WrapMode == WrapMode.Loop || m_WrapMode == WrapMode.PingPong || m_Playing.wrapMode == WrapMode.Loop)
                {
                    return true;
                }
                if ((Time.time - m_PlayStart) * m_Playing.speed >= m_Playing.length)
                {
                    m_Playing = null;
                    return false;
                }
                return true;
            }
        }

        public AnimationState this[string name] => m_States.Find(s => s.name == name);

        public int GetClipCount()
        {
            return m_States.Count;
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip == null)
            {
                return;
            }
            RemoveClip(newName);
            m_States.Add(new AnimationState { clip = clip, name = newName });
        }

        public void RemoveClip(string clipName)
        {
            m_States.RemoveAll(s => s.name == clipName);
        }

        public void RemoveClip(AnimationClip clip)
        {
            m_States.RemoveAll(s => s.clip == clip);
        }

        public bool Play()
        {
            return Play(PlayMode.StopSameLayer);
        }

        public bool Play(PlayMode mode)
        {
            if (m_Clip == null)
            {
                return false;
            }
            if (this[m_Clip.name] == null)
            {
                AddClip(m_Clip, m_Clip.name);
            }
            return Play(m_Clip.name, mode);
        }

        public bool Play(string animation)
        {
            return Play(animation, PlayMode.StopSameLayer);
        }

        public bool Play(string animation, PlayMode mode)
        {
            AnimationState state = this[animation];
            if (state == null)
            {
                return false;
            }
            m_Playing = state;
            m_PlayStart = Time.time;
            state.enabled = true;
            return true;
        }

        public void CrossFade(string animation, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer)
        {
            Play(animation, mode);
        }

        public void Stop()
        {
            m_Playing = null;
        }

        public void Stop(string name)
        {
            if (m_Playing != null && m_Playing.name == name)
            {
                m_Playing = null;
            }
        }

        public void Rewind()
        {
            m_PlayStart = Time.time;
        }

        public void Sample()
        {
        }

        public bool IsPlaying(string name)
        {
            return isPlaying && m_Playing != null && m_Playing.name == name;
        }

        public IEnumerator GetEnumerator()
        {
            return m_States.GetEnumerator();
        }

        private void Awake()
        {
            if (m_Clip != null && this[m_Clip.name] == null)
            {
                AddClip(m_Clip, m_Clip.name);
            }
        }

        private void OnEnable()
        {
            if (m_PlayAutomatically && m_Clip != null)
            {
                Play();
            }
        }
    }

    public enum AnimationCullingType
    {
        AlwaysAnimate = 0,
        BasedOnRenderers = 1,
    }
}
