// Stand-in for Unity's UnityEngine.Audio (AudioMixer, AudioMixerGroup, AudioMixerSnapshot): exposed parameters stored by name; no mixing.
using System;
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public enum AudioMixerUpdateMode
    {
        Normal = 0,
        UnscaledTime = 1,
    }

    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        private readonly List<AudioMixerGroup> m_Groups = new List<AudioMixerGroup>();
        private readonly List<AudioMixerSnapshot> m_Snapshots = new List<AudioMixerSnapshot>();

        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        public AudioMixerUpdateMode updateMode { get; set; }

        /// <summary>The last snapshot transitioned to.</summary>
        public AudioMixerSnapshot currentSnapshot { get; private set; }

        public bool SetFloat(string name, float value)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            m_Floats[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            if (name != null && m_Floats.TryGetValue(name, out value))
            {
                return true;
            }
            value = 0f;
            return false;
        }

        public bool ClearFloat(string name)
        {
            return name != null && m_Floats.Remove(name);
        }

        /// <summary>Groups whose path contains subPath; a stand-in mixer makes the group on first request ("Master" for an empty path).</summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            string key = string.IsNullOrEmpty(subPath) ? "Master" : subPath;
            List<AudioMixerGroup> result = m_Groups.FindAll(g => g.name.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0);
            if (result.Count == 0)
            {
                AudioMixerGroup group = new AudioMixerGroup { name = key };
                group.m_Mixer = this;
                m_Groups.Add(group);
                result.Add(group);
            }
            return result.ToArray();
        }

        /// <summary>The snapshot with that name (a stand-in mixer makes it on first request).</summary>
        public AudioMixerSnapshot FindSnapshot(string name)
        {
            AudioMixerSnapshot snapshot = m_Snapshots.Find(s => s.name == name);
            if (snapshot == null)
            {
                snapshot = new AudioMixerSnapshot { name = name ?? "" };
                snapshot.m_Mixer = this;
                m_Snapshots.Add(snapshot);
            }
            return snapshot;
        }

        public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach)
        {
            if (snapshots == null || snapshots.Length == 0)
            {
                return;
            }
            int best = 0;
            for (int i = 1; i < snapshots.Length && weights != null && i < weights.Length; i++)
            {
                if (weights[i] > weights[best])
                {
                    best = i;
                }
            }
            currentSnapshot = snapshots[best];
        }

        internal void SetCurrentSnapshot(AudioMixerSnapshot snapshot)
        {
            currentSnapshot = snapshot;
        }
    }

    public class AudioMixerGroup : Object
    {
        internal AudioMixer m_Mixer;

        public AudioMixer audioMixer => m_Mixer;
    }

    public class AudioMixerSnapshot : Object
    {
        internal AudioMixer m_Mixer;

        public AudioMixer audioMixer => m_Mixer;

        public void TransitionTo(float timeToReach)
        {
            if (m_Mixer != null)
            {
                m_Mixer.SetCurrentSnapshot(this);
            }
        }
    }
}
