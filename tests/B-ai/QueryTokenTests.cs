using System.Threading.Tasks;
using AIPlayer;
using Xunit;

namespace Program.Tests.B_ai
{
    // The AI teacher's query token and usage check: a token is asked for before a question, the usage route tells
    // whether the account has questions left, and once they are used up no new token is handed out.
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
    }
}
