using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AIPlayer;
using UnityEngine;
using Xunit;

namespace Program.Tests.B_ai
{
    // Text-to-speech for the characters of an experience: with a provider that has no streaming, a line is cut into chunks
    // at sentence ends and each chunk's speech is fetched and played in turn on the character's voice; a stop releases the
    // waiting caller with false and fetches no more chunks. Speech to text: recorded samples are sent to the service as WAV.
    public class CharacterSpeechTests : AiRun
    {
        const string Line = "The heart has four chambers, and each one has its own job in moving blood. "
            + "The right side sends blood to the lungs, the left to the body.";

        [Fact]
        public void ALineIsSpokenChunkByChunkAndAStopEndsIt()
        {
            new GameObject("Playback").AddComponent<StreamingPlaybackManager>();
            var speech = new GameObject("AIPlayers").AddComponent<ExperienceDialogueManager>();
            Set(speech, "audioSourceProvider", AudioSourceProvider.OpenAI);
            var voice = new GameObject("Character").AddComponent<AudioSource>();
            EngineLoop.Run(1);

            var played = new List<AudioClip>();
            int started = 0;
            Task<bool> playing = null;
            OnLoop(() => playing = speech.PlaySpeechAsync(Line, "nova", "Calm", voice, () => started++));
            Assert.True(Until(() =>
            {
                if (voice.isPlaying && !played.Contains(voice.clip)) played.Add(voice.clip);
                return playing.IsCompleted;
            }));
            Assert.True(playing.Result);
            Assert.Equal(1, started);
            // The stand-in service speaks 0.06 s a character.
            var chunks = StreamingPlaybackManager.Instance.ChunkText(Line);
            Assert.Equal(2, chunks.Count);
            Assert.Equal(chunks.Select(c => c.Length * 0.06f), played.Select(c => c.length), new Near());

            played.Clear();
            OnLoop(() => playing = speech.PlaySpeechAsync(Line, "nova", "Calm", voice));
            Assert.True(Until(() => voice.isPlaying));
            played.Add(voice.clip);
            OnLoop(speech.StopSpeech);
            Assert.True(Until(() => playing.IsCompleted, 5));
            Assert.False(playing.Result);
            EngineLoop.Run((int)(chunks[0].Length * 0.06f * 60) + 30);
            Assert.Same(played[0], voice.clip);
        }

        [Fact]
        public void StereoSamplesKeepTheirChannelsWhenResampledForTranscription()
        {
            // A second of 8 kHz stereo, loud on the left and silent on the right.
            var samples = new List<float>();
            for (int i = 0; i < 8000; i++) { samples.Add(0.5f); samples.Add(0f); }
            Task<bool> token = null;
            OnLoop(() => token = RestUtility.RefreshQueryToken());
            Assert.True(Until(() => token.IsCompleted) && token.Result);
            Task<string> heard = null;
            OnLoop(() => heard = OpenAIAPI.SpeechToText(samples, 8000, 2));
            Assert.True(Until(() => heard.IsCompleted));

            Assert.Equal("I heard 1.0 seconds of speech.", heard.Result);
        }

        sealed class Near : IEqualityComparer<float>
        {
            public bool Equals(float a, float b) => System.Math.Abs(a - b) < 0.01f;
            public int GetHashCode(float value) => 0;
        }
    }
}
