// Stand-in for Unity's UnityEngine.AudioSource / AudioBehaviour: keeps clip, volume, pitch, loop, time and play state; a non-looping clip stops after its length; no sound.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Logarithmic = 0,
        Linear = 1,
        Custom = 2,
    }

    public enum AudioVelocityUpdateMode
    {
        Auto = 0,
        Fixed = 1,
        Dynamic = 2,
    }

    public enum FFTWindow
    {
        Rectangular = 0,
        Triangle = 1,
        Hamming = 2,
        Hanning = 3,
        Blackman = 4,
        BlackmanHarris = 5,
    }

    public class AudioBehaviour : Behaviour
    {
    }

    public sealed class AudioSource : AudioBehaviour
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private float m_Pitch = 1f;
        [SerializeField] private bool m_Loop;
        [SerializeField] private bool m_Mute;
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private AudioMixerGroup m_OutputAudioMixerGroup;

        // Playback state: the clip plays from m_StartTime (unscaled seconds); pausing freezes the position.
        private bool m_Playing;
        private bool m_Paused;
        private float m_StartTime;
        private float m_PausedPosition;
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

        public float pitch
        {
            get { return m_Pitch; }
            set
            {
                float position = time;
                m_Pitch = Mathf.Clamp(value, -3f, 3f);
                if (m_Playing && !m_Paused)
                {
                    SetPosition(position);
                }
            }
        }

        public bool loop
        {
            get { return m_Loop; }
            set { m_Loop = value; }
        }

        public bool mute
        {
            get { return m_Mute; }
            set { m_Mute = value; }
        }

        public bool playOnAwake
        {
            get { return m_PlayOnAwake; }
            set { m_PlayOnAwake = value; }
        }

        public AudioMixerGroup outputAudioMixerGroup
        {
            get { return m_OutputAudioMixerGroup; }
            set { m_OutputAudioMixerGroup = value; }
        }

        public float spatialBlend { get; set; }

        public int priority { get; set; } = 128;

        public float panStereo { get; set; }

        public float reverbZoneMix { get; set; } = 1f;

        public float dopplerLevel { get; set; } = 1f;

        public float spread { get; set; }

        public float minDistance { get; set; } = 1f;

        public float maxDistance { get; set; } = 500f;

        public AudioRolloffMode rolloffMode { get; set; }

        public bool bypassEffects { get; set; }

        public bool bypassListenerEffects { get; set; }

        public bool bypassReverbZones { get; set; }

        public bool ignoreListenerVolume { get; set; }

        public bool ignoreListenerPause { get; set; }

        public AudioVelocityUpdateMode velocityUpdateMode { get; set; }

        public bool spatialize { get; set; }

        public bool spatializePostEffects { get; set; }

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

        public bool isVirtual => false;

        /// <summary>Playback position in seconds.</summary>
        public float time
        {
            get
            {
                if (!m_Playing && !m_Paused)
                {
                    return 0f;
                }
                if (m_Paused)
                {
                    return m_PausedPosition;
                }
                float position = Math.Max(0f, (Now - m_StartTime) * Math.Abs(m_Pitch));
                float length = m_Clip != null ? m_Clip.length : 0f;
                if (length > 0f)
                {
                    if (m_Loop)
                    {
                        position %= length;
                    }
                    else if (position >= length)
                    {
                        return 0f;
                    }
                }
                return position;
            }
            set
            {
                if (m_Paused)
                {
                    m_PausedPosition = Math.Max(0f, value);
                }
                else
                {
                    SetPosition(Math.Max(0f, value));
                }
            }
        }

        public int timeSamples
        {
            get { return m_Clip != null ? (int)(time * m_Clip.frequency) : 0; }
            set
            {
                if (m_Clip != null && m_Clip.frequency > 0)
                {
                    time = value / (float)m_Clip.frequency;
                }
            }
        }

        private static float Now => Time.unscaledTime;

        private void SetPosition(float position)
        {
            float speed = Math.Abs(m_Pitch) > 1e-6f ? Math.Abs(m_Pitch) : 1f;
            m_StartTime = Now - position / speed;
        }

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

        public void Play(ulong delay)
        {
            PlayAt(Now + delay / 44100f);
        }

        public void PlayDelayed(float delay)
        {
            PlayAt(Now + Math.Max(0f, delay));
        }

        public void PlayScheduled(double time)
        {
            PlayAt((float)Math.Max(time, Now));
        }

        public void SetScheduledStartTime(double time)
        {
            if (m_Playing)
            {
                m_StartTime = (float)time;
            }
        }

        public void SetScheduledEndTime(double time)
        {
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

        public void PlayOneShot(AudioClip clip)
        {
            PlayOneShot(clip, 1f);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null)
            {
                Debug.LogWarning("PlayOneShot was called with a null AudioClip.");
                return;
            }
            float speed = Math.Abs(m_Pitch) > 1e-6f ? Math.Abs(m_Pitch) : 1f;
            m_OneShotEnd = Math.Max(m_OneShotEnd, Now + clip.length / speed);
            StubAudio.Record(this, clip, true);
        }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
            m_OneShotEnd = -1f;
        }

        public void Stop(bool stopOneShots)
        {
            m_Playing = false;
            m_Paused = false;
            if (stopOneShots)
            {
                m_OneShotEnd = -1f;
            }
        }

        public void Pause()
        {
            if (MainPlaying())
            {
                m_PausedPosition = time;
                m_Paused = true;
            }
        }

        public void UnPause()
        {
            if (m_Paused)
            {
                m_Paused = false;
                SetPosition(m_PausedPosition);
            }
        }

        public void GetOutputData(float[] samples, int channel)
        {
            if (samples != null)
            {
                Array.Clear(samples, 0, samples.Length);
            }
        }

        public void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            if (samples != null)
            {
                Array.Clear(samples, 0, samples.Length);
            }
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

        public static float volume
        {
            get { return s_Volume; }
            set { s_Volume = Mathf.Clamp01(value); }
        }

        public static bool pause { get; set; }

        public AudioVelocityUpdateMode velocityUpdateMode { get; set; }

        public static void GetOutputData(float[] samples, int channel)
        {
            if (samples != null)
            {
                Array.Clear(samples, 0, samples.Length);
            }
        }

        public static void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            if (samples != null)
            {
                Array.Clear(samples, 0, samples.Length);
            }
        }

        internal static void ResetState()
        {
            s_Volume = 1f;
            pause = false;
        }
    }

    public enum AudioSpeakerMode
    {
        Mono = 1,
        Stereo = 2,
        Quad = 3,
        Surround = 4,
        Mode5point1 = 5,
        Mode7point1 = 6,
        Prologic = 7,
    }

    public struct AudioConfiguration
    {
        public AudioSpeakerMode speakerMode;
        public int dspBufferSize;
        public int sampleRate;
        public int numRealVoices;
        public int numVirtualVoices;
    }

    public sealed class AudioSettings
    {
        public delegate void AudioConfigurationChangeHandler(bool deviceWasChanged);

        private static AudioConfiguration s_Config = new AudioConfiguration
        {
            speakerMode = AudioSpeakerMode.Stereo,
            dspBufferSize = 1024,
            sampleRate = 48000,
            numRealVoices = 32,
            numVirtualVoices = 512,
        };

        public static event AudioConfigurationChangeHandler OnAudioConfigurationChanged;

        /// <summary>The audio clock: unscaled game time here.</summary>
        public static double dspTime => Time.unscaledTime;

        public static int outputSampleRate => s_Config.sampleRate;

        public static AudioSpeakerMode speakerMode => s_Config.speakerMode;

        public static AudioSpeakerMode driverCapabilities => AudioSpeakerMode.Stereo;

        public static AudioConfiguration GetConfiguration()
        {
            return s_Config;
        }

        public static bool Reset(AudioConfiguration config)
        {
            s_Config = config;
            OnAudioConfigurationChanged?.Invoke(false);
            return true;
        }

        public static void GetDSPBufferSize(out int bufferLength, out int numBuffers)
        {
            bufferLength = s_Config.dspBufferSize;
            numBuffers = 4;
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

        /// <summary>Every Play/PlayOneShot/PlayClipAtPoint since the last Reset, oldest first (capped at 1000 entries).</summary>
        public static IReadOnlyList<PlayRecord> Played => s_Played;

        /// <summary>Names of the clips played since the last Reset.</summary>
        public static List<string> PlayedClipNames()
        {
            List<string> names = new List<string>();
            foreach (PlayRecord r in s_Played)
            {
                names.Add(r.Clip != null ? r.Clip.name : null);
            }
            return names;
        }

        internal static void Record(AudioSource source, AudioClip clip, bool oneShot)
        {
            if (s_Played.Count >= 1000)
            {
                s_Played.RemoveAt(0);
            }
            s_Played.Add(new PlayRecord { Source = source, Clip = clip, OneShot = oneShot, Time = UnityEngine.Time.unscaledTime });
        }

        public static void Clear()
        {
            s_Played.Clear();
        }

        /// <summary>Clears the play log and the listener's static state.</summary>
        public static void Reset()
        {
            s_Played.Clear();
            AudioListener.ResetState();
        }
    }
}
