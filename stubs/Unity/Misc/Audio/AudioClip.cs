// Stand-in for Unity's UnityEngine.AudioClip: name, length, samples, frequency and sample data; plays nothing.
using System;

namespace UnityEngine
{
    public enum AudioClipLoadType
    {
        DecompressOnLoad = 0,
        Streaming = 2,
    }

    public sealed class AudioClip : Object
    {
        public delegate void PCMReaderCallback(float[] data);

        public delegate void PCMSetPositionCallback(int position);

        private int m_Samples;
        private int m_Channels = 1;
        private int m_Frequency = 44100;

        /// <summary>Public here (private in Unity) so hosts and tests can make clips; prefer Create.</summary>
        public AudioClip()
        {
        }

        /// <summary>Length in seconds (samples / frequency).</summary>
        public float length => m_Frequency > 0 ? m_Samples / (float)m_Frequency : 0f;

        public AudioClipLoadType loadType { get; set; } = AudioClipLoadType.DecompressOnLoad;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return Create(name, lengthSamples, channels, frequency, stream, null, null);
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream,
            PCMReaderCallback pcmreadercallback, PCMSetPositionCallback pcmsetpositioncallback)
        {
            if (name == null)
            {
                throw new NullReferenceException();
            }
            if (lengthSamples <= 0)
            {
                throw new ArgumentException("Length of created clip must be larger than 0");
            }
            if (channels <= 0)
            {
                throw new ArgumentException("Number of channels in created clip must be greater than 0");
            }
            if (frequency <= 0)
            {
                throw new ArgumentException("Frequency in created clip must be greater than 0");
            }
            // Both callbacks are dropped here. Unity calls the reader callback to fill the clip's
            // sample data, and keeps calling it as a streamed clip plays.
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.m_Samples = lengthSamples;
            clip.m_Channels = channels;
            clip.m_Frequency = frequency;
            clip.loadType = stream ? AudioClipLoadType.Streaming : AudioClipLoadType.DecompressOnLoad;
            return clip;
        }
    }
}
