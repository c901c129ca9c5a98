/*
 * Exercises ScratchpadHistory directly, without a board: undo and redo of one step, the step
 * limit, folding of repeated text edits, no-op edits, and grouped changes. Each change is built by
 * Pos or Text with a before and an after value for one id on page "page".
 */
using BrabeMex.Scratchpad;
using Xunit;

namespace Program.Tests.CreatorMedia
{
    // Rules of the shared whiteboard's undo/redo history (ScratchpadHistory).
    public class ScratchpadHistoryTests : EngineRun
    {
        /// <summary>
        /// Pos puts x into the change's A value and Text puts the text into S. The assertions read
        /// these fields back from the step's Undo and Redo lists.
        /// </summary>
        static ScratchpadChange Pos(string id, float x) => new ScratchpadChange(ScratchpadDataKey.Position, id, 0, x, 0f, "", "page");
        static ScratchpadChange Text(string id, string text) => new ScratchpadChange(ScratchpadDataKey.Text, id, 0, 0f, 0f, text, "page");

        [Fact]
        public void UndoThenRedoReplaysTheSameStepAndANewEditDropsRedo()
        {
            var history = new ScratchpadHistory();
            history.RecordField(Pos("a", 0), Pos("a", 1));

            Assert.True(history.TryUndo(out var undone));
            Assert.Equal(0f, undone.Undo[0].Change.A);
            Assert.True(history.CanRedo);
            Assert.True(history.TryRedo(out var redone));
            // Redo hands back the same step object that undo returned, not a rebuilt copy.
            Assert.Same(undone, redone);
            Assert.Equal(1f, redone.Redo[0].Change.A);

            history.TryUndo(out _);
            // A new edit after an undo discards the redo branch.
            history.RecordField(Pos("b", 0), Pos("b", 2));
            Assert.False(history.CanRedo);
        }

        [Fact]
        public void OnlyTheLastFiftyStepsCanBeUndone()
        {
            var history = new ScratchpadHistory();
            // RecordFieldSequential records MaxSteps + 5 separate steps. Only MaxSteps of them can
            // be undone, so the oldest five are dropped.
            for (int i = 0; i < ScratchpadHistory.MaxSteps + 5; i++)
                history.RecordFieldSequential(Pos("a", i), Pos("a", i + 1));

            int undone = 0;
            while (history.TryUndo(out _)) undone++;
            Assert.Equal(ScratchpadHistory.MaxSteps, undone);
        }

        [Fact]
        public void RepeatedTextEditsFoldIntoOneStepAndNoOpEditsRecordNothing()
        {
            var history = new ScratchpadHistory();
            // Recording equal before and after values creates no step.
            history.RecordField(Pos("a", 1), Pos("a", 1));
            Assert.False(history.CanUndo);

            // Two edits of the same text id fold into one step. Its undo restores "" and its redo
            // sets "Hi", and no second step is left.
            history.RecordField(Text("t", ""), Text("t", "H"));
            history.RecordField(Text("t", "H"), Text("t", "Hi"));
            Assert.True(history.TryUndo(out var step));
            Assert.Equal("", step.Undo[0].Change.S);
            Assert.Equal("Hi", step.Redo[0].Change.S);
            Assert.False(history.CanUndo);
        }

        [Fact]
        public void AGroupCommitsAsOneStepAndUndoWaitsForItsEnd()
        {
            var history = new ScratchpadHistory();
            // While a group is open nothing can be undone. EndGroup commits both changes as a
            // single step with two redo entries.
            history.BeginGroup();
            history.RecordField(Pos("a", 0), Pos("a", 1));
            history.RecordField(Pos("b", 0), Pos("b", 1));
            Assert.False(history.TryUndo(out _));
            history.EndGroup();

            Assert.True(history.TryUndo(out var step));
            Assert.Equal(2, step.Redo.Count);
            Assert.False(history.CanUndo);
        }
    }
}
