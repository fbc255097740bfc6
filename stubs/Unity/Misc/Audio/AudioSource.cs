// Stand-in for Unity's UnityEngine.AudioSource / AudioBehaviour: keeps clip, volume, pitch, loop, time and play state; a non-looping clip stops after its length; no sound.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioBehaviour : Behaviour
    {
    }

    public sealed class AudioSource : AudioBehaviour
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private float m_Pitch = 1f;
        [SerializeField] private bool m_Loop;
        [SerializeField] private bool m_PlayOnAwake = true;

        // Playback state: the clip plays from m_StartTime (unscaled seconds); pausing freezes the position.
        private bool m_Playing;
        private bool m_Paused;
        private float m_StartTime;
        private float m_OneShotEnd = -1f;

        public AudioClip clip
        {
            get { return m_Clip; }
            set { m_Clip = value; }
        }

        public float volume
        {
            get { return m_Volume; }
            set { m_Volume = Mathf.Clamp01(value); }
        }

        public bool loop
        {
            get { return m_Loop; }
            set { m_Loop = value; }
        }

        public bool playOnAwake
        {
            get { return m_PlayOnAwake; }
            set { m_PlayOnAwake = value; }
        }

        public float spatialBlend { get; set; }

        public int priority { get; set; } = 128;

        /// <summary>True while the clip plays (or waits for a delayed start), or a one-shot is sounding.</summary>
        public bool isPlaying
        {
            get
            {
                if (m_OneShotEnd >= 0f && Now < m_OneShotEnd)
                {
                    return true;
                }
                return MainPlaying();
            }
        }

        private static float Now => Time.unscaledTime;

        private bool MainPlaying()
        {
            if (!m_Playing || m_Paused)
            {
                return false;
            }
            if (m_Clip == null)
            {
                m_Playing = false;
                return false;
            }
            if (m_Loop)
            {
                return true;
            }
            // A pitch near zero is timed here as normal speed, so the clip still ends after its
            // length. In Unity a zero pitch halts the playhead, and the clip does not end.
            float speed = Math.Abs(m_Pitch) > 1e-6f ? Math.Abs(m_Pitch) : 1f;
            if (Now < m_StartTime)
            {
                return true;
            }
            if ((Now - m_StartTime) * speed >= m_Clip.length)
            {
                m_Playing = false;
                return false;
            }
            return true;
        }

        public void Play()
        {
            PlayAt(Now);
        }

        private void PlayAt(float start)
        {
            if (m_Clip == null)
            {
                return;
            }
            m_Playing = true;
            m_Paused = false;
            m_StartTime = start;
            StubAudio.Record(this, m_Clip, false);
        }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
            m_OneShotEnd = -1f;
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
            PlayClipAtPoint(clip, position, 1f);
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            if (clip == null)
            {
                return;
            }
            GameObject go = new GameObject("One shot audio");
            go.transform.position = position;
            AudioSource source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.spatialBlend = 1f;
            source.volume = volume;
            source.Play();
            Destroy(go, clip.length * (Time.timeScale < 0.01f ? 0.01f : Time.timeScale));
        }

        private void OnEnable()
        {
            if (m_PlayOnAwake && m_Clip != null && !m_Playing)
            {
                Play();
            }
        }

        private void OnDisable()
        {
            m_Playing = false;
            m_Paused = false;
            m_OneShotEnd = -1f;
        }
    }

    public sealed class AudioListener : AudioBehaviour
    {
        private static float s_Volume = 1f;

        public static bool pause { get; set; }

        internal static void ResetState()
        {
            s_Volume = 1f;
            pause = false;
        }
    }

    /// <summary>Stand-in observation point (not Unity API): records what the audio stand-ins were asked to play, for tests and the host.</summary>
    public static class StubAudio
    {
        public struct PlayRecord
        {
            public AudioSource Source;
            public AudioClip Clip;
            public bool OneShot;
            public float Time;
        }

        private static readonly List<PlayRecord> s_Played = new List<PlayRecord>();

        internal static void Record(AudioSource source, AudioClip clip, bool oneShot)
        {
            if (s_Played.Count >= 1000)
            {
                s_Played.RemoveAt(0);
            }
            s_Played.Add(new PlayRecord { Source = source, Clip = clip, OneShot = oneShot, Time = UnityEngine.Time.unscaledTime });
        }

        /// <summary>Clears the play log and the listener's static state.</summary>
        public static void Reset()
        {
            s_Played.Clear();
            AudioListener.ResetState();
        }
    }
}
