using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.CreatorMedia
{
    // Job: music on the boombox (BoomboxRevamped): song list, mute, volume.
    public class BoomboxTests : EngineRun
    {
        static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);

        static BoomboxSong Song(string name)
        {
            var song = ScriptableObject.CreateInstance<BoomboxSong>();
            song.songName = name;
            song.song = AudioClip.Create(name, 44100, 1, 44100, false);
            return song;
        }

        static T Ui<T>(string name) where T : Component => new GameObject(name).AddComponent<T>();

        static BoomboxRevamped Boombox(out AudioSource source, out TextMeshProUGUI title, out TextMeshProUGUI volume, out Slider slider, bool playOnStart)
        {
            var go = new GameObject("Boombox");
            go.SetActive(false);
            var boombox = go.AddComponent<BoomboxRevamped>();
            source = go.AddComponent<AudioSource>();
            title = Ui<TextMeshProUGUI>("Title");
            volume = Ui<TextMeshProUGUI>("Volume");
            slider = Ui<Slider>("Volume slider");
            slider.value = 0.5f;
            Set(boombox, "audioSource", source);
            Set(boombox, "songs", new[] { Song("One"), Song("Two"), Song("Three") });
            Set(boombox, "volumeText", volume);
            Set(boombox, "songTitleText", title);
            Set(boombox, "loopToggle", Ui<Toggle>("Loop"));
            Set(boombox, "shuffleButton", Ui<Button>("Shuffle"));
            Set(boombox, "volumeUIButton", Ui<Button>("Mute"));
            Set(boombox, "volumeIcon", Ui<Image>("Icon"));
            Set(boombox, "soundParticles", new ParticleSystem[0]);
            Set(boombox, "volumeSlider", slider);
            Set(boombox, "playOnStart", playOnStart);
            go.SetActive(true);
            EngineLoop.Run(1);
            return boombox;
        }

        [Fact]
        public void BoomboxPlaysTheSongListAndWrapsAround()
        {
            var boombox = Boombox(out var source, out var title, out var volume, out _, playOnStart: true);
            Assert.True(source.isPlaying);
            Assert.Equal("One", title.text);
            Assert.Equal("50", volume.text);

            boombox.PlayPreviousSong();
            Assert.Equal("Three", title.text);
            Assert.Equal("Three", source.clip.name);
            boombox.PlayNextSong();
            boombox.PlayNextSong();
            Assert.Equal("Two", title.text);
            Assert.True(source.isPlaying);
        }

        [Fact]
        public void MutedBoomboxStaysSilentWhileSongsChangeAndVolumeIsKept()
        {
            var boombox = Boombox(out var source, out var title, out var volume, out var slider, playOnStart: false);
            Assert.True(source.mute);
            Assert.False(source.isPlaying);
            Assert.Equal("Muted", title.text);

            boombox.PlayNextSong();
            slider.value = 0.8f;
            Assert.False(source.isPlaying);
            Assert.Equal("Muted", volume.text);
            Assert.Equal(0.8f, source.volume);

            boombox.ToggleMute();
            Assert.True(source.isPlaying);
            Assert.Equal("Two", title.text);
            Assert.Equal("80", volume.text);
        }
    }
}
