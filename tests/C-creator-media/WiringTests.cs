using System.Collections.Generic;
using CreatorSpace;
using Pelvotia;
using UnityEngine;
using Xunit;

namespace Program.Tests.CreatorMedia
{
    // Job: wire logic nodes (WiringManager, WiringManagerInit, the AbstractNode subclasses).
    public class WiringTests : EngineRun
    {
        readonly List<string> messages = new List<string>();

        readonly List<SelectionBubble> overflows = new List<SelectionBubble>();

        WiringManager Manager()
        {
            CreatorRoom.Enter();
            var go = new GameObject("Wiring");
            go.SetActive(false);
            go.AddComponent<WiringManagerInit>();
            var manager = go.AddComponent<WiringManager>()
                .With("flowConnectionPrefab", new GameObject("Flow wire").AddComponent<LineRenderer>())
                .With("dataConnectionPrefab", new GameObject("Data wire").AddComponent<LineRenderer>());
            go.SetActive(true);
            WiringManager.OnNodeMessage += messages.Add;
            WiringManager.OnOverflow += (bubble, _) => overflows.Add(bubble);
            return manager;
        }

        static T Node<T>(out SelectionBubble bubble) where T : AbstractNode
        {
            var go = new GameObject(typeof(T).Name);
            var node = go.AddComponent<T>();
            foreach (var field in typeof(T).GetFields())
                if (typeof(AbstractBubbleSocket).IsAssignableFrom(field.FieldType))
                {
                    var socket = new GameObject(field.Name);
                    socket.transform.SetParent(go.transform, false);
                    field.SetValue(node, socket.AddComponent(field.FieldType));
                }
            bubble = CreatorRoom.Bubble(go);
            return node;
        }

        static LogNode Log(string text, out SelectionBubble bubble) => Node<LogNode>(out bubble).With("toLog", text);

        ButtonNode button;
        IfElseNode branch;
        LogNode no, yes;
        SelectionBubble branchBubble, noBubble;

        // A button wired into an if/else node whose branches each log.
        void Circuit()
        {
            Manager();
            button = Node<ButtonNode>(out _);
            branch = Node<IfElseNode>(out branchBubble);
            no = Log("no", out noBubble);
            yes = Log("yes", out var last);
            Assert.True(EngineLoop.RunUntil(() => SelectionBubble.Registry.IsBubbleRegistered(last), 20));
            EngineLoop.Run(2);
            WiringManager.AddWire(button.onPress, branch.input);
            WiringManager.AddWire(branch.onFalse, no.log);
            WiringManager.AddWire(branch.onTrue, yes.log);
            EngineLoop.Run(2);
        }

        [Fact]
        public void APressFlowsThroughTheIfElseNodeToTheLogOfItsBranch()
        {
            Circuit();
            Assert.True(WiringManager.HasConnection(branch.onFalse, no.log));

            // The condition has no wire, so it reads its default, false.
            button.OnPress();
            EngineLoop.Run(2);
            Assert.Equal(new[] { "no" }, messages);
        }

        [Fact]
        public void AFlowLoopIsCutAtTheFrameLimitAndReportedAgainstItsNode()
        {
            Circuit();
            WiringManager.AddWire(no.done, no.log);
            EngineLoop.Run(2);

            button.OnPress();
            EngineLoop.Run(2);
            Assert.Equal(new[] { noBubble }, overflows);
            Assert.InRange(messages.Count, 90, 100);
        }

        [Fact]
        public void ADeletedNodeTakesItsWiresWithIt()
        {
            Circuit();
            Object.Destroy(branchBubble.gameObject);
            EngineLoop.Run(2);

            Assert.False(WiringManager.HasConnection(button.onPress, branch.input));
            Assert.Equal(0, ((ISocket)no.log).GetWireCount());
            button.OnPress();
            EngineLoop.Run(2);
            Assert.Empty(messages);
        }
    }
}
