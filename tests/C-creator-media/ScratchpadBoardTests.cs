/*
 * Builds linked whiteboard sheets with their gateways and selection bubbles. The first test shows
 * a second copy receiving the first board's layout as a late-join message and matching its pages.
 * The second test fills a board to its page limit and undoes one page.
 */
using BrabeMex.Scratchpad;
using CreatorSpace;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace Program.Tests.CreatorMedia
{
    // Job: the shared whiteboard (ScratchpadSheet, ScratchpadGateway): a player who joins late gets the board
    // as it stands; undo and the page limit.
    public class ScratchpadBoardTests : EngineRun
    {
        /// <summary>
        /// The sheet and gateway are linked to each other while the object is inactive, so both
        /// references exist when the components start. The bubble is created only after activation.
        /// </summary>
        static ScratchpadSheet Board(out SelectionBubble bubble)
        {
            var go = new GameObject("Scratchpad");
            go.SetActive(false);
            var sheet = go.AddComponent<ScratchpadSheet>();
            var gateway = go.AddComponent<ScratchpadGateway>().With("sheet", sheet);
            sheet.With("gateway", gateway);
            go.SetActive(true);
            bubble = CreatorRoom.Bubble(go);
            return sheet;
        }

        [Fact]
        public void APlayerWhoJoinsLateGetsThePagesAsTheyStand()
        {
            CreatorRoom.Enter();
            var board = Board(out var bubble);
            var copy = Board(out var copyBubble);
            // The copy must be registered as a bubble before it can receive a message. Two more
            // frames let both boards settle.
            Assert.True(EngineLoop.RunUntil(() => SelectionBubble.Registry.IsBubbleRegistered(copyBubble), 20));
            EngineLoop.Run(2);

            board.AddPage();
            board.AddPage();
            // A board starts with one page, so two AddPage calls give three pages, and index 1 is
            // the middle one.
            board.GoToPage(1);
            EngineLoop.Run(2);
            Assert.Equal(3, board.PageCount);

            // What the owner sends a newcomer (SendLateJoin), arriving at the newcomer's copy of the board.
            var snapshot = board.Gateway.LayoutWrite();
            ((SelectionBubble.IPeer)copy.Gateway).Send(PhotonNetwork.LocalPlayer.ActorNumber, "late_join", snapshot);
            EngineLoop.Run(2);

            Assert.Equal(3, copy.PageCount);
            Assert.Equal(1, copy.ActivePageIndex);
            // The copy holds the board's pages and active page, but no undo history comes with the
            // snapshot.
            Assert.False(copy.CanUndo);
        }
    
        [Fact]
        public void PagesStopAtTheLimitAndOneUndoTakesBackANewPage()
        {
            CreatorRoom.Enter();
            var board = Board(out var bubble);
            Assert.True(EngineLoop.RunUntil(() => SelectionBubble.Registry.IsBubbleRegistered(bubble), 20));
            EngineLoop.Run(2);

            // The loop calls AddPage MaxPageCount times, starting from one page. Only MaxPageCount
            // - 1 calls can succeed, so the last call shows that the limit holds.
            for (int i = 0; i < ScratchpadSheet.MaxPageCount; i++)
            {
                board.AddPage();
                EngineLoop.Run(1);
            }
            Assert.Equal(ScratchpadSheet.MaxPageCount, board.PageCount);
            Assert.Equal(ScratchpadSheet.MaxPageCount - 1, board.ActivePageIndex);

            // Undo removes the last page added, and the active index steps back to the page before
            // it.
            board.Undo();
            EngineLoop.Run(1);
            Assert.Equal(ScratchpadSheet.MaxPageCount - 1, board.PageCount);
            Assert.Equal(ScratchpadSheet.MaxPageCount - 2, board.ActivePageIndex);
        }
    }
}
