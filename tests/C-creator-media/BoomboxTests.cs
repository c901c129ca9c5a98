/*
 * Drives two boombox components through their public controls and checks the audio source and
 * labels they update. Boombox builds a BoomboxRevamped with three one-second songs and fresh UI
 * parts, filling its serialized fields by reflection before it starts. The first two tests use
 * that rig: one plays and steps through the list, the other starts muted. The last test wires a
 * BoomboxPlayer to a pushable button and presses it by simulation.
 */
using System.Collections.Generic;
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
        /// <summary>
        /// Finds the field on the object's runtime type, public or not, including inherited public
        /// fields; a name it can't find makes GetField return null, and SetValue then throws.
        /// </summary>
        static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);

        /// <summary>
        /// The clip carries the same name as the song, so source.clip.name can be checked against
        /// the title; 44100 samples of one channel at 44100 Hz make each clip one second long.
        /// </summary>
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
            // Components added to an inactive object skip Awake and OnEnable until it is switched
            // on, so the boombox first runs with every field filled in; the single frame
            // afterwards lets its Start run.
            var go = new GameObject("Boombox");
            go.SetActive(false);
            var boombox = go.AddComponent<BoomboxRevamped>();
            source = go.AddComponent<AudioSource>();
            title = Ui<TextMeshProUGUI>("Title");
            volume = Ui<TextMeshProUGUI>("Volume");
            slider = Ui<Slider>("Volume slider");
            // The slider starts at 0.5, which the boombox shows as "50".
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
            // From "One", previous wraps to the last song, "Three"; next twice then goes Three,
            // One, Two, still playing.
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

            // With playOnStart false the boombox starts muted and silent. While muted, the next
            // song and the new slider value are stored without playback: the song becomes "Two"
            // and the source volume follows the slider to 0.8, but the label keeps "Muted".
            // Unmuting then plays "Two" and shows 0.8 as "80".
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

        // The spawnable boombox (BoomboxPlayer): its push button changes station, the dial sets the volume.
        [Fact]
        public void TheBoomboxButtonArmsOnTheFirstPressThenStepsAndWrapsStations()
        {
            var go = new GameObject("Boombox");
            go.SetActive(false);
            var source = go.AddComponent<AudioSource>();
            var panels = new List<GameObject> { new GameObject("A"), new GameObject("B") };
            var button = new GameObject("Button").AddComponent<PushablePhysicalButton>()
                .With("startPoint", go.transform).With("endPoint", go.transform);
            button.pressedEvent = new UnityEngine.Events.UnityEvent();
            go.AddComponent<BoomboxPlayer>()
                .With("Songs", new List<AudioClip> { Song("A").song, Song("B").song })
                .With("Player", source).With("InfoPanels", panels).With("boomButton", button);
            // Activating runs the player's start-up, which loads the first clip, "A", and plays
            // it.
            go.SetActive(true);
            Assert.Equal("A", source.clip.name);
            Assert.True(source.isPlaying);

            // The first press leaves "A" playing; each later press steps to the next clip and
            // shows only that clip's info panel, wrapping from "B" back to "A".
            button.SimulateButtonClick();
            Assert.Equal("A", source.clip.name);
            button.SimulateButtonClick();
            Assert.Equal("B", source.clip.name);
            Assert.False(panels[0].activeSelf);
            Assert.True(panels[1].activeSelf);
            button.SimulateButtonClick();
            Assert.Equal("A", source.clip.name);
        }
    }
}
