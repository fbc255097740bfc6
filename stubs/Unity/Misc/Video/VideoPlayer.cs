// Stand-in for Unity's UnityEngine.Video (VideoPlayer, VideoClip and enums): keeps settings and play state, runs the clock from frame time and raises its events; shows nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine.Video
{
    public enum VideoSource
    {
        VideoClip = 0,
    }

    public sealed class VideoClip : Object
    {
        /// <summary>Public here so hosts and tests can make clips.</summary>
        public VideoClip()
        {
        }

        public ulong frameCount { get; set; }

        public double frameRate { get; set; } = 30;

        public double length => frameRate > 0 ? frameCount / frameRate : 0;
    }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        [SerializeField] private VideoSource m_Source;
        [SerializeField] private VideoClip m_Clip;
        [SerializeField] private string m_Url = "";
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private bool m_Looping;
        [SerializeField] private float m_PlaybackSpeed = 1f;

        private bool m_Playing;
        private bool m_Paused;
        private bool m_Prepared;
        private bool m_PendingPrepared;
        private bool m_PendingStarted;
        private double m_StartTime;
        private double m_PausedTime;

        public event EventHandler prepareCompleted;

        public event EventHandler loopPointReached;

        public event EventHandler started;

        /// <summary>Length in seconds of the clip (0 for a URL or no clip: such a video ends on the next frame).</summary>
        public double length => m_Source == VideoSource.VideoClip && m_Clip != null ? m_Clip.length : 0;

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

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
            m_Prepared = false;
            m_PendingPrepared = false;
            m_PendingStarted = false;
            m_PausedTime = 0;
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
            // prepareCompleted fires on the first Update after Prepare with no loading done, while
            // Unity raises it only once the source is actually ready, which can take several
            // frames.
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
