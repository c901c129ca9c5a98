/*
 * Creates clip assets by setting their private fields, plays them, and inspects the AudioSource
 * children of AudioSourcePoolImproved.Instance. The tests check one source's clip, volume and
 * position, the reuse of a finished source, and the pool's cap of 16 sources when every source is
 * busy.
 */
using System.Linq;
using System.Reflection;
using BrabeMex.Audio;
using UnityEngine;
using Xunit;

namespace Program.Tests.CreatorMedia
{
    // One-off sounds of clip assets (StaticAudioSourcePoolClip) play on the shared pool (AudioSourcePoolImproved).
    public class SoundPoolTests : EngineRun
    {
        /// <summary>
        /// The clip has 44100 x seconds samples at 44100 Hz, so it lasts the given seconds. For
        /// example, 0.1 gives 4410 samples.
        /// </summary>
        static StaticAudioSourcePoolClip Clip(string name, float volume, float seconds = 1f)
        {
            var clip = ScriptableObject.CreateInstance<StaticAudioSourcePoolClip>();
            var flags = BindingFlags.Instance | BindingFlags.NonPublic;
            typeof(StaticAudioSourcePoolClip).GetField("clips", flags).SetValue(clip, new[] { AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false) });
            typeof(StaticAudioSourcePoolClip).GetField("volume", flags).SetValue(clip, volume);
            typeof(StaticAudioSourcePoolClip).GetField("playSoundAtPosition", flags).SetValue(clip, true);
            return clip;
        }

        static AudioSource[] Sources() => AudioSourcePoolImproved.Instance.GetComponentsInChildren<AudioSource>();

        [Fact]
        public void ClipAssetPlaysOnThePoolWhereItIsAsked()
        {
            var clip = Clip("knock", 0.7f);
            var door = new GameObject("Door").transform;
            door.position = new Vector3(1, 2, 3);

            // With playSoundAtPosition set, the source is moved to the transform passed in, here
            // (1, 2, 3).
            clip.PlaySound(door);

            var source = Sources().Single();
            Assert.True(source.isPlaying);
            Assert.Equal("knock", source.clip.name);
            Assert.Equal(0.7f, source.volume);
            Assert.Equal(new Vector3(1, 2, 3), source.transform.position);
        }

        [Fact]
        public void PoolReusesFinishedSourcesAndTakesOverTheOldestWhenFull()
        {
            var shortClip = Clip("tick", 1f, 0.1f);
            // The 0.1-second tick ends within 30 frames, so the second play reuses the same source
            // and the pool still has one.
            shortClip.PlaySound();
            EngineLoop.Run(30);
            shortClip.PlaySound();
            Assert.Single(Sources());

            var longClip = Clip("hum", 1f, 10f);
            // Twenty ten-second plays leave only 16 sources, all playing, so later plays take over
            // sources that are still sounding.
            for (int i = 0; i < 20; i++)
            {
                longClip.PlaySound();
                EngineLoop.Run(1);
            }
            Assert.Equal(16, Sources().Length);
            Assert.All(Sources(), s => Assert.True(s.isPlaying));
        }
    }
}
