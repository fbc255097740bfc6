/*
 * Plays one BGM, one sound effect, one voice and one ambience through their managers and checks
 * labels, clip names and volumes, then checks that unknown keys play nothing and that Stop ends
 * the BGM and the ambience. The voice and ambience volumes are set on the engine config before
 * anything plays, so the sources should carry them. Sound effects are counted through SeManager's
 * private onPlayed event, read by reflection.
 */
using System.Linq;
using CommonLib.Manager;
using UnityEngine;
using Utage;
using Xunit;

namespace Tests
{
    public class CommonLibSoundTests
    {
        [Fact]
        public void SoundPlaysBgmSeVoiceAndAmbienceByKeyAtTheConfigVolumesAndStops()
        {
            var host = Game.Start();
            var sound = host.Find<Sound>();
            var sm = host.Find<SoundManager>();
            var config = host.Find<AdvEngine>().Config;
            // The volumes are set before playing, so each source should start at these values.
            config.VoiceVolume = 0.5f;
            config.AmbienceVolume = 0.25f;
            var played = new System.Collections.Generic.List<string>();
            ((UnityEngine.Events.UnityEvent)typeof(SeManager).GetField("onPlayed", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .GetValue(sound.se)).AddListener(() => played.Add("se"));

            // Each call goes through Do, which picks the active manager of that type and then
            // plays 0.1 s.
            host.Do<BgmManager>(x => x.Play("Bgm04"));
            host.Do<SeManager>(x => x.PlayByKey("Click"));
            host.Do<VoiceManager>(x => x.PlayByKey("Item31"));
            host.Do<AmbienceManager>(x => x.PlayByKey("Club"));
            Assert.True(sm.IsPlayingBgm());
            Assert.Equal("Bgm04", sound.bgm.CurrentLabel);
            // Exactly one sound effect has played so far.
            Assert.Single(played);
            var voice = sound.voice.GetComponent<AudioSource>();
            Assert.Equal("Item31", voice.clip.name);
            // The voice source takes the configured voice volume of 0.5.
            Assert.Equal(0.5f, voice.volume);
            Assert.True(sound.ambience.IsPlayingKey("Club"));
            // The playing ambience source may sit on the manager or on a child, including inactive
            // ones, so both sets are searched for the first that is playing.
            var amb = sound.ambience.GetComponentsInChildren<AudioSource>(true).Concat(sound.ambience.GetComponents<AudioSource>()).First(s => s.isPlaying);
            Assert.Equal(0.25f, amb.volume);

            // Keys the tables don't hold play nothing.
            host.Do<BgmManager>(x => x.Play("NoSuchBgm"));
            host.Do<SeManager>(x => x.PlayByKey("NoSuchSe"));
            // After the unknown keys, the label still reads Bgm04 and the effect count stays at
            // one.
            Assert.Equal("Bgm04", sound.bgm.CurrentLabel);
            Assert.Single(played);

            host.Do<BgmManager>(x => x.Stop());
            host.Do<AmbienceManager>(x => x.Stop());
            // After stopping, 0.5 s passes before playback is checked.
            host.Wait(0.5f);
            Assert.False(sm.IsPlayingBgm());
            Assert.False(sound.ambience.IsPlaying);
        }
    }
}
