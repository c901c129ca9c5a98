using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AIPlayer;
using BrabeMex.NewAI;
using Xunit;

namespace Program.Tests.B_ai
{
    // The AI teacher's query token and usage check: a token is asked for before a question, the usage route tells
    // whether the account has questions left, and once they are used up no new token is handed out. The AI avatars'
    // client draws a new token when the proxy refuses an expired one (401) and tries once more; a refusal of the new token
    // for usage (402) marks the limit.
    public class QueryTokenTests : AiRun
    {
        static T Await<T>(System.Func<Task<T>> start)
        {
            Task<T> task = null;
            OnLoop(() => task = start());
            Assert.True(Until(() => task.IsCompleted));
            return task.Result;
        }

        [Fact]
        public void TokenIsHandedOutWhileQuestionsAreLeftAndRefusedAfter()
        {
            DataFile("ai/usage.json", "{ \"queries\": 1 }");

            Assert.True(Await(() => RestUtility.CheckHasRemainingUsage()));
            Assert.True(Await(() => RestUtility.RefreshQueryToken()));
            Assert.True(RestUtility.HasValidQueryToken());

            Assert.False(Await(() => RestUtility.CheckHasRemainingUsage()));
            Assert.False(Await(() => RestUtility.RefreshQueryToken()));
        }

        [Fact]
        public void ExpiredTokenIsRenewedOnceAndAUsedUpAccountMarksTheLimit()
        {
            DataFile("ai/usage.json", "{ \"queries\": 2, \"token_uses\": 1 }");
            NexusRemoteSettings.AIKillSwitch = false;
            var said = new List<AiPromptTurn> { new AiPromptTurn("user", "What is a cell?") };
            System.Func<Task<string>> ask = () => AiSpeechClient.Complete("Answer briefly.", said, CancellationToken.None, false);

            Assert.True(Await(() => AiSpeechClient.BeginInteraction()));
            Assert.Equal("What is a cell?", Await(ask));
            // The token was good for one call: the proxy refuses it, a second token is drawn and the call goes through.
            Assert.Equal("What is a cell?", Await(ask));
            Assert.False(AiSpeechClient.UsageLimitReached);
            // Refused again, and the account has no tokens left.
            Assert.Null(Await(ask));
            Assert.True(AiSpeechClient.UsageLimitReached);
        }
    }
}
