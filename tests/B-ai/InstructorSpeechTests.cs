using System;
using System.Collections.Generic;
using BRATAREL;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Program.Tests.B_ai
{
    // The teaching sim's instructor reads text aloud: the text is cut into sentence chunks, each chunk is synthesised
    // through the AI proxy's speech route (the first as a beginning, the last as an ending, the rest as continuations)
    // while the one before it plays, and the clips play one after another.
    public class InstructorSpeechTests : AiRun
    {
        [Fact]
        public void TextIsReadAloudChunkByChunkInTurn()
        {
            var spoken = new List<JObject>();
            Action<string, string, string, Dictionary<string, string>> onRequest = (method, url, payload, headers) =>
            {
                if (url.EndsWith("/audio/speech")) lock (spoken) spoken.Add(JObject.Parse(payload));
            };
            APIMonitor.OnRequestSent += onRequest;
            try
            {
                var go = new GameObject("Instructor");
                var source = go.AddComponent<AudioSource>();
                var instructor = go.AddComponent<LightweightTTSInstructor>();
                EngineLoop.Run(1);

                string first = "Good morning class, today we are going to look at how plants make food.";
                string second = "They take in light through their leaves and water through their roots.";
                string third = "Let us begin with the leaves and the small openings on their undersides.";
                OnLoop(() => instructor.TTSPlay(first + " " + second + " " + third));

                var played = new List<AudioClip>();
                Assert.True(Until(() =>
                {
                    if (source.clip != null && !played.Contains(source.clip)) played.Add(source.clip);
                    return played.Count == 3 && !source.isPlaying || spoken.Count > 3;
                }, 20000));

                Assert.Equal(3, spoken.Count);
                Assert.Equal(new[] { first, second, third }, spoken.ConvertAll(s => (string)s["input"]));
                Assert.StartsWith("This is the beginning", (string)spoken[0]["instructions"]);
                Assert.StartsWith("This is a continuation", (string)spoken[1]["instructions"]);
                Assert.StartsWith("This is the final part", (string)spoken[2]["instructions"]);
                Assert.Equal(3, played.Count);
            }
            finally
            {
                APIMonitor.OnRequestSent -= onRequest;
            }
        }
    }
}
