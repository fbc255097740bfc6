// Stand-in for Unity's UnityEngine.AudioClip: name, length, samples, frequency and sample data; plays nothing.
using System;

namespace UnityEngine
{
    public enum AudioClipLoadType
    {
        DecompressOnLoad = 0,
        CompressedInMemory = 1,
        Streaming = 2,
    }

    public enum AudioDataLoadState
    {
        Unloaded = 0,
        Loading = 1,
        Loaded = 2,
        Failed = 3,
    }

    public sealed class AudioClip : Object
    {
        public delegate void PCMReaderCallback(float[] data);

        public delegate void PCMSetPositionCallback(int position);

        private int m_Samples;
        private int m_Channels = 1;
        private int m_Frequency = 44100;
        private float[] m_Data;

        /// <summary>Public here (private in Unity) so hosts and tests can make clips; prefer Create.</summary>
        public AudioClip()
        {
        }

        /// <summary>Length in seconds (samples / frequency).</summary>
        public float length => m_Frequency > 0 ? m_Samples / (float)m_Frequency : 0f;

        public int samples => m_Samples;

        public int channels => m_Channels;

        public int frequency => m_Frequency;

        public AudioClipLoadType loadType { get; set; } = AudioClipLoadType.DecompressOnLoad;

        public AudioDataLoadState loadState { get; private set; } = AudioDataLoadState.Loaded;

        public bool preloadAudioData { get; set; } = true;

        public bool loadInBackground { get; set; }

        public bool ambisonic { get; set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return Create(name, lengthSamples, channels, frequency, stream, null, null);
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback)
        {
            return Create(name, lengthSamples, channels, frequency, stream, pcmreadercallback, null);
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
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.m_Samples = lengthSamples;
            clip.m_Channels = channels;
            clip.m_Frequency = frequency;
            clip.loadType = stream ? AudioClipLoadType.Streaming : AudioClipLoadType.DecompressOnLoad;
            return clip;
        }

        /// <summary>Stand-in helper (not Unity API): a silent clip of the given length in seconds.</summary>
        public static AudioClip CreateSilent(string name, float seconds, int frequency = 44100)
        {
            return Create(name, Math.Max(1, (int)Math.Round(seconds * frequency)), 1, frequency, false);
        }

        public bool LoadAudioData()
        {
            loadState = AudioDataLoadState.Loaded;
            return true;
        }

        public bool UnloadAudioData()
        {
            loadState = AudioDataLoadState.Unloaded;
            return true;
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null)
            {
                return false;
            }
            for (int i = 0; i < data.Length; i++)
            {
                int src = offsetSamples * m_Channels + i;
                data[i] = m_Data != null && src >= 0 && src < m_Data.Length ? m_Data[src] : 0f;
            }
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null)
            {
                return false;
            }
            int total = m_Samples * m_Channels;
            if (m_Data == null)
            {
                m_Data = new float[total];
            }
            for (int i = 0; i < data.Length; i++)
            {
                int dst = offsetSamples * m_Channels + i;
                if (dst >= 0 && dst < total)
                {
                    m_Data[dst] = data[i];
                }
            }
            return true;
        }
    }
}
