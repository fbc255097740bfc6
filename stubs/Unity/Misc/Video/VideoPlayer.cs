// Stand-in for Unity's UnityEngine.Video (VideoPlayer, VideoClip and enums): keeps settings and play state, runs the clock from frame time and raises its events; shows nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine.Video
{
    public enum VideoRenderMode
    {
        CameraFarPlane = 0,
        CameraNearPlane = 1,
        RenderTexture = 2,
        MaterialOverride = 3,
        APIOnly = 4,
    }

    public enum VideoSource
    {
        VideoClip = 0,
        Url = 1,
    }

    public enum VideoAudioOutputMode
    {
        None = 0,
        AudioSource = 1,
        Direct = 2,
        APIOnly = 3,
    }

    public enum VideoAspectRatio
    {
        NoScaling = 0,
        FitVertically = 1,
        FitHorizontally = 2,
        FitInside = 3,
        FitOutside = 4,
        Stretch = 5,
    }

    public enum VideoTimeSource
    {
        AudioDSPTimeSource = 0,
        GameTimeSource = 1,
    }

    public enum VideoTimeReference
    {
        Freerun = 0,
        InternalTime = 1,
        ExternalTime = 2,
    }

    public sealed class VideoClip : Object
    {
        /// <summary>Public here so hosts and tests can make clips.</summary>
        public VideoClip()
        {
        }

        /// <summary>Stand-in helper (not Unity API): a clip of the given length.</summary>
        public static VideoClip Create(string name, double lengthSeconds, double frameRate = 30, uint width = 1920, uint height = 1080)
        {
            VideoClip clip = new VideoClip { name = name ?? "" };
            clip.frameRate = frameRate;
            clip.frameCount = (ulong)Math.Max(0, Math.Round(lengthSeconds * frameRate));
            clip.width = width;
            clip.height = height;
            return clip;
        }

        public string originalPath { get; set; } = "";

        public ulong frameCount { get; set; }

        public double frameRate { get; set; } = 30;

        public double length => frameRate > 0 ? frameCount / frameRate : 0;

        public uint width { get; set; } = 1920;

        public uint height { get; set; } = 1080;

        public uint pixelAspectRatioNumerator { get; set; } = 1;

        public uint pixelAspectRatioDenominator { get; set; } = 1;

        public bool sRGB { get; set; } = true;

        public ushort audioTrackCount { get; set; }
    }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        public delegate void FrameReadyEventHandler(VideoPlayer source, long frameIdx);

        public delegate void TimeEventHandler(VideoPlayer source, double seconds);

        [SerializeField] private VideoSource m_Source;
        [SerializeField] private VideoClip m_Clip;
        [SerializeField] private string m_Url = "";
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private bool m_Looping;
        [SerializeField] private float m_PlaybackSpeed = 1f;
        [SerializeField] private VideoRenderMode m_RenderMode = VideoRenderMode.CameraFarPlane;
        [SerializeField] private RenderTexture m_TargetTexture;
        [SerializeField] private Camera m_TargetCamera;

        private bool m_Playing;
        private bool m_Paused;
        private bool m_Prepared;
        private bool m_PendingPrepared;
        private bool m_PendingStarted;
        private double m_StartTime;
        private double m_PausedTime;
        private readonly Dictionary<ushort, float> m_DirectVolume = new Dictionary<ushort, float>();
        private readonly Dictionary<ushort, bool> m_DirectMute = new Dictionary<ushort, bool>();
        private readonly Dictionary<ushort, AudioSource> m_TargetAudio = new Dictionary<ushort, AudioSource>();

        public event EventHandler prepareCompleted;

        public event EventHandler loopPointReached;

        public event EventHandler started;

        public event EventHandler frameDropped;

        public event ErrorEventHandler errorReceived;

        public event EventHandler seekCompleted;

        public event TimeEventHandler clockResyncOccurred;

        public event FrameReadyEventHandler frameReady;

        public VideoSource source
        {
            get { return m_Source; }
            set { m_Source = value; }
        }

        public VideoClip clip
        {
            get { return m_Clip; }
            set { m_Clip = value; }
        }

        public string url
        {
            get { return m_Url; }
            set { m_Url = value ?? ""; }
        }

        public bool playOnAwake
        {
            get { return m_PlayOnAwake; }
            set { m_PlayOnAwake = value; }
        }

        public bool isLooping
        {
            get { return m_Looping; }
            set { m_Looping = value; }
        }

        public float playbackSpeed
        {
            get { return m_PlaybackSpeed; }
            set
            {
                double t = time;
                m_PlaybackSpeed = value;
                time = t;
            }
        }

        public VideoRenderMode renderMode
        {
            get { return m_RenderMode; }
            set { m_RenderMode = value; }
        }

        public RenderTexture targetTexture
        {
            get { return m_TargetTexture; }
            set { m_TargetTexture = value; }
        }

        public Camera targetCamera
        {
            get { return m_TargetCamera; }
            set { m_TargetCamera = value; }
        }

        public float targetCameraAlpha { get; set; } = 1f;

        public string targetMaterialProperty { get; set; } = "_MainTex";

        public VideoAspectRatio aspectRatio { get; set; } = VideoAspectRatio.FitVertically;

        public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;

        public ushort controlledAudioTrackCount { get; set; } = 1;

        public ushort audioTrackCount => m_Clip != null ? m_Clip.audioTrackCount : (ushort)0;

        public static ushort controlledAudioTrackMaxCount => 64;

        public bool waitForFirstFrame { get; set; } = true;

        public bool skipOnDrop { get; set; } = true;

        public bool sendFrameReadyEvents { get; set; }

        public bool isPrepared => m_Prepared;

        public bool isPlaying => m_Playing && !m_Paused;

        public bool isPaused => m_Paused;

        public bool canSetTime => true;

        public bool canSetSkipOnDrop => true;

        public bool canSetPlaybackSpeed => true;

        public bool canStep => true;

        public bool canSetTimeSource => true;

        public VideoTimeSource timeSource { get; set; } = VideoTimeSource.GameTimeSource;

        public VideoTimeReference timeReference { get; set; }

        public double externalReferenceTime { get; set; }

        public Texture texture => m_TargetTexture;

        public uint width => m_Clip != null ? m_Clip.width : 0u;

        public uint height => m_Clip != null ? m_Clip.height : 0u;

        public float frameRate => m_Clip != null ? (float)m_Clip.frameRate : 0f;

        public ulong frameCount => m_Clip != null ? m_Clip.frameCount : 0ul;

        /// <summary>Length in seconds of the clip (0 for a URL or no clip: such a video ends on the next frame).</summary>
        public double length => m_Source == VideoSource.VideoClip && m_Clip != null ? m_Clip.length : 0;

        public double clockTime => time;

        public double time
        {
            get
            {
                if (m_Paused)
                {
                    return m_PausedTime;
                }
                if (!m_Playing)
                {
                    return 0;
                }
                double t = Math.Max(0, (Now - m_StartTime) * m_PlaybackSpeed);
                double len = length;
                if (m_Looping && len > 0)
                {
                    t %= len;
                }
                else if (len > 0 && t > len)
                {
                    t = len;
                }
                return t;
            }
            set
            {
                double v = Math.Max(0, value);
                if (m_Paused)
                {
                    m_PausedTime = v;
                }
                else
                {
                    m_StartTime = Now - v / (Math.Abs(m_PlaybackSpeed) > 1e-6 ? m_PlaybackSpeed : 1f);
                }
                seekCompleted?.Invoke(this);
            }
        }

        public long frame
        {
            get { return (long)(time * frameRate); }
            set
            {
                if (frameRate > 0)
                {
                    time = value / (double)frameRate;
                }
            }
        }

        private static double Now => Time.unscaledTime;

        public void Prepare()
        {
            if (!m_Prepared)
            {
                m_Prepared = true;
                m_PendingPrepared = true;
            }
        }

        public void Play()
        {
            Prepare();
            if (m_Paused)
            {
                m_Paused = false;
                m_StartTime = Now - m_PausedTime / (Math.Abs(m_PlaybackSpeed) > 1e-6 ? m_PlaybackSpeed : 1f);
                return;
            }
            if (m_Playing)
            {
                return;
            }
            m_Playing = true;
            m_StartTime = Now;
            m_PendingStarted = true;
        }

        public void Pause()
        {
            if (!m_Playing || m_Paused)
            {
                if (!m_Playing)
                {
                    Prepare();
                    m_Playing = true;
                    m_Paused = true;
                    m_PausedTime = 0;
                }
                return;
            }
            m_PausedTime = time;
            m_Paused = true;
        }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
            m_Prepared = false;
            m_PendingPrepared = false;
            m_PendingStarted = false;
            m_PausedTime = 0;
        }

        public void StepForward()
        {
            if (frameRate > 0)
            {
                double t = time + 1.0 / frameRate;
                if (!m_Paused)
                {
                    Pause();
                }
                m_PausedTime = t;
            }
        }

        public ushort GetAudioChannelCount(ushort trackIndex)
        {
            return 2;
        }

        public uint GetAudioSampleRate(ushort trackIndex)
        {
            return 48000;
        }

        public string GetAudioLanguageCode(ushort trackIndex)
        {
            return "";
        }

        public void EnableAudioTrack(ushort trackIndex, bool enabled)
        {
        }

        public bool IsAudioTrackEnabled(ushort trackIndex)
        {
            return true;
        }

        public float GetDirectAudioVolume(ushort trackIndex)
        {
            float v;
            return m_DirectVolume.TryGetValue(trackIndex, out v) ? v : 1f;
        }

        public void SetDirectAudioVolume(ushort trackIndex, float volume)
        {
            m_DirectVolume[trackIndex] = Mathf.Clamp01(volume);
        }

        public bool GetDirectAudioMute(ushort trackIndex)
        {
            bool m;
            return m_DirectMute.TryGetValue(trackIndex, out m) && m;
        }

        public void SetDirectAudioMute(ushort trackIndex, bool mute)
        {
            m_DirectMute[trackIndex] = mute;
        }

        public AudioSource GetTargetAudioSource(ushort trackIndex)
        {
            AudioSource s;
            return m_TargetAudio.TryGetValue(trackIndex, out s) ? s : null;
        }

        public void SetTargetAudioSource(ushort trackIndex, AudioSource source)
        {
            m_TargetAudio[trackIndex] = source;
        }

        private void OnEnable()
        {
            if (m_PlayOnAwake && (m_Clip != null || !string.IsNullOrEmpty(m_Url)))
            {
                Play();
            }
        }

        private void OnDisable()
        {
            Stop();
        }

        // Called every frame by the stand-in runtime: raises deferred events and the end of the clip.
        private void Update()
        {
            if (m_PendingPrepared)
            {
                m_PendingPrepared = false;
                prepareCompleted?.Invoke(this);
            }
            if (!m_Playing || m_Paused)
            {
                return;
            }
            if (m_PendingStarted)
            {
                m_PendingStarted = false;
                started?.Invoke(this);
                return;
            }
            double elapsed = (Now - m_StartTime) * m_PlaybackSpeed;
            double len = length;
            if (elapsed >= len)
            {
                if (m_Looping && len > 0)
                {
                    m_StartTime += len / (Math.Abs(m_PlaybackSpeed) > 1e-6 ? m_PlaybackSpeed : 1f);
                    loopPointReached?.Invoke(this);
                }
                else
                {
                    m_Playing = false;
                    loopPointReached?.Invoke(this);
                }
            }
        }
    }
}
