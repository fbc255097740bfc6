// Stand-in for Utage's sound layer (SoundManager, SoundPlayMode, SoundType, AssetFileManager/AssetFile, AdvSoundSetting): keeps BGM and SE state, plays nothing.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Utage
{
    public enum SoundPlayMode
    {
        Add,
        Cancel,
        NotPlaySame,
        Replay,
    }

    public enum SoundType
    {
        Bgm,
        Ambience,
        Voice,
        Se,
    }

    // A loaded asset. Loading is instant headless.
    public class AssetFile
    {
        readonly HashSet<object> users = new HashSet<object>();

        public string FileName { get; private set; }
        public bool IsLoadEnd { get { return true; } }

        // Audio of a sound file (a named stand-in clip when the Unity stub can build one).
        public AudioClip Clip { get; set; }

        public AssetFile(string fileName)
        {
            FileName = fileName ?? "";
        }

        public void Use(object owner)
        {
            if (owner != null)
            {
                users.Add(owner);
            }
        }

        public void Unuse(object owner)
        {
            if (owner != null)
            {
                users.Remove(owner);
            }
        }
    }

    public static class AssetFileManager
    {
        static readonly Dictionary<string, AssetFile> files = new Dictionary<string, AssetFile>();

        // Returns the file (cached by path) with owner counted as a user.
        public static AssetFile Load(string path, object owner)
        {
            path = path ?? "";
            AssetFile file;
            if (!files.TryGetValue(path, out file))
            {
                file = new AssetFile(path);
                files.Add(path, file);
            }
            file.Use(owner);
            return file;
        }
    }

    public class AdvSoundSettingData
    {
        public string Key { get; set; } = "";
        public SoundType Type { get; set; }
        public string FileName { get; set; } = "";
    }

    // The sound labels of the book's optional `Sound` sheet (header `Label	Type	FileName`).
    public class AdvSoundSetting
    {
        readonly Dictionary<string, AdvSoundSettingData> dataTbl = new Dictionary<string, AdvSoundSettingData>();

        public void Add(AdvSoundSettingData data)
        {
            dataTbl[data.Key] = data;
        }

        public void Clear()
        {
            dataTbl.Clear();
        }

        // The data of a label, or null.
        public AdvSoundSettingData FindData(string label)
        {
            AdvSoundSettingData data;
            if (label != null && dataTbl.TryGetValue(label, out data))
            {
                return data;
            }
            return null;
        }

        // Asset path of a label: Sound/<Type>/<FileName> (FileName defaults to the label).
        public string LabelToFilePath(string label, SoundType type)
        {
            AdvSoundSettingData data = FindData(label);
            string file = data != null && !string.IsNullOrEmpty(data.FileName) ? data.FileName : label;
            if (string.IsNullOrEmpty(file))
            {
                return "";
            }
            return "Sound/" + type + "/" + file;
        }
    }

    // Sound state: one BGM and any number of SEs.
    public class SoundManager : MonoBehaviour
    {
        static SoundManager instance;

        public class SePlaying
        {
            public string Label { get; internal set; }
            public AudioClip Clip { get; internal set; }
            public bool Loop { get; internal set; }
            public float Time { get; internal set; }
        }

        readonly List<SePlaying> seList = new List<SePlaying>();

        public static SoundManager GetInstance()
        {
            if (instance == null)
            {
                instance = FindFirstObjectByType<SoundManager>(FindObjectsInactive.Include);
            }
            return instance;
        }

        // File of the BGM playing or last played ("" none).
        public string CurrentBgmName { get; private set; } = "";
        public AudioClip CurrentBgmClip { get; private set; }
        public float BgmFadeOutTime { get; private set; }
        bool isPlayingBgm;

        protected virtual void Awake()
        {
            if (instance == null)
            {
                instance = this;
            }
        }

        protected virtual void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }

        public void PlayBgm(AssetFile file)
        {
            if (file == null)
            {
                return;
            }
            CurrentBgmName = file.FileName;
            CurrentBgmClip = file.Clip;
            isPlayingBgm = true;
        }

        public void StopBgm()
        {
            StopBgm(0f);
        }

        public void StopBgm(float fadeTime)
        {
            BgmFadeOutTime = fadeTime;
            isPlayingBgm = false;
        }

        public bool IsPlayingBgm()
        {
            return isPlayingBgm;
        }

        public void PlaySe(AudioClip clip)
        {
            PlaySe(clip, clip != null ? clip.name : "", SoundPlayMode.Add, false);
        }

        public void PlaySe(AudioClip clip, string label, SoundPlayMode playMode = SoundPlayMode.Add, bool isLoop = false)
        {
            if (clip == null)
            {
                return;
            }
            label = label ?? clip.name;
            bool playing = IsPlayingSe(label);
            switch (playMode)
            {
                case SoundPlayMode.Cancel:
                case SoundPlayMode.NotPlaySame:
                    if (playing)
                    {
                        return;
                    }
                    break;
                case SoundPlayMode.Replay:
                    StopSe(label, 0f);
                    break;
            }
            seList.Add(new SePlaying { Label = label, Clip = clip, Loop = isLoop, Time = 0f });
        }

        public bool IsPlayingSe(string label)
        {
            foreach (SePlaying se in seList)
            {
                if (se.Label == label)
                {
                    return true;
                }
            }
            return false;
        }

        public void StopSe(string label, float fadeTime)
        {
            // fadeTime is ignored here and in StopSeAll: matching SEs are dropped at once rather
            // than faded out over that time as Utage's sound manager does.
            seList.RemoveAll(se => se.Label == label);
        }

        public void StopSeAll(float fadeTime)
        {
            seList.Clear();
        }

        public void StopAll(float fadeTime)
        {
            StopBgm(fadeTime);
            StopSeAll(fadeTime);
        }

        // Non-looping SEs end after their clip length.
        protected virtual void Update()
        {
            float dt = UnityEngine.Time.unscaledDeltaTime;
            for (int i = seList.Count - 1; i >= 0; i--)
            {
                SePlaying se = seList[i];
                se.Time += dt;
                if (!se.Loop && (se.Clip == null || se.Time >= se.Clip.length))
                {
                    seList.RemoveAt(i);
                }
            }
        }
    }
}
