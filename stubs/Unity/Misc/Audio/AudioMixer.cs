// Stand-in for Unity's UnityEngine.Audio (AudioMixer, AudioMixerGroup, AudioMixerSnapshot): exposed parameters stored by name; no mixing.
using System;
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public enum AudioMixerUpdateMode
    {
    }
}
