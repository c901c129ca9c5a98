/*
 * Builds logic-node circuits and checks how the wiring system runs them. Manager clears
 * WiringManager's statics, enters a room and builds the manager with its two wire prefabs. It also
 * subscribes to the static message and overflow events, which collect into this instance's lists.
 * Node creates any AbstractNode with a fresh child object for every public socket field, plus a
 * selection bubble. Wires are added only after the last node's bubble is registered and two more
 * steps have run. The tests then press nodes and read the logged messages, the overflow reports
 * and the connection queries.
 */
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
        /// <summary>
        /// Collects every node message raised through the static OnNodeMessage event.
        /// </summary>
        readonly List<string> messages = new List<string>();

        readonly List<SelectionBubble> overflows = new List<SelectionBubble>();

        WiringManager Manager()
        {
            // Static wiring state is cleared first, so wires and registrations left by an earlier
            // test do not carry over.
            WiringManager.ClearStatics();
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
            // Every public field whose type is an AbstractBubbleSocket gets a new child object
            // carrying a component of exactly that field's type.
            foreach (var field in typeof(T).GetFields())
                if (typeof(AbstractBubbleSocket).IsAssignableFrom(field.FieldType))
                {
                    var socket = new GameObject(field.Name);
                    socket.transform.SetParent(go.transform, false);
                    field.SetValue(node, socket.AddComponent(field.FieldType));
                }
            // The bubble is returned through out so tests can destroy a node or match overflow
            // reports against it.
            bubble = CreatorRoom.Bubble(go);
            return node;
        }

        // An operation node whose one operation returns nothing: it counts its runs and passes the flow on.
        class CountNode : AbstractMultiOpNode
        {
            public NumberInputSocket amount;
            public FlowInputSocket count;
            public FlowOutputSocket done;
            public int runs;

            /// <summary>
            /// A flow into count first runs the registered operation, then passes the flow out
            /// through done.
            /// </summary>
            protected override void Start()
            {
                base.Start();
                count.onFlow.AddListener(() =>
                {
                    DoOperation();
                    done.Flow();
                });
            }

            /// <summary>
            /// The only operation takes a double and returns nothing; it ignores the value and just
            /// counts the run.
            /// </summary>
            protected override void RegisterOperations() =>
                AddOperation("count", "count", new System.Action<double>(_ => runs++), -1, new IReceiver[] { amount, count }, done);
        }

        /// <summary>
        /// toLog is the text that LogNode logs when no message is wired into it.
        /// </summary>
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
            // Waits up to a bound of 20 for the last bubble to be registered before wiring.
            Assert.True(EngineLoop.RunUntil(() => SelectionBubble.Registry.IsBubbleRegistered(last), 20));
            EngineLoop.Run(2);
            // The button feeds the branch. Each branch outcome then feeds its own log node.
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
            // This wire sends the no log's own done output back into its log input, which makes an
            // endless flow loop.
            WiringManager.AddWire(no.done, no.log);
            EngineLoop.Run(2);

            button.OnPress();
            EngineLoop.Run(2);
            // The loop is cut once and reported against no's bubble, after between 90 and 100
            // logged messages.
            Assert.Equal(new[] { noBubble }, overflows);
            Assert.InRange(messages.Count, 90, 100);
        }

        [Fact]
        public void ADeletedNodeTakesItsWiresWithIt()
        {
            Circuit();
            // Destroying the branch's bubble object removes the branch node and both its incoming
            // and outgoing wires.
            Object.Destroy(branchBubble.gameObject);
            EngineLoop.Run(2);

            Assert.False(WiringManager.HasConnection(button.onPress, branch.input));
            // The no log loses its only wire, the one that came from the branch's false output.
            Assert.Equal(0, ((ISocket)no.log).GetWireCount());
            button.OnPress();
            EngineLoop.Run(2);
            Assert.Empty(messages);
        }

        [Fact]
        public void ADataWireIsAskedWhenTheLogRunsAndItsNumberBecomesText()
        {
            Manager();
            var screen = Node<TouchscreenNode>(out _);
            screen.menu = screen.gameObject.AddComponent<BrabeMexContextMenuProvider>();
            var log = Log("unwired", out var last);
            Assert.True(EngineLoop.RunUntil(() => SelectionBubble.Registry.IsBubbleRegistered(last), 20));
            EngineLoop.Run(2);
            WiringManager.AddWire(screen.onButton, log.log);
            WiringManager.AddWire(screen.whichButton, log.customMessage);
            EngineLoop.Run(2);

            // Button 3 sends a flow to the log. The log then asks the wired whichButton socket for
            // its value and logs the number 3 as text in place of "unwired".
            screen.HandleButton(3);
            EngineLoop.Run(2);
            Assert.Equal(new[] { "3" }, messages);
        }

        [Fact]
        public void AnOperationThatReturnsNothingRunsAndPassesTheFlowOn()
        {
            Manager();
            var press = Node<ButtonNode>(out _);
            var counter = Node<CountNode>(out _);
            counter.menu = counter.gameObject.AddComponent<BrabeMexContextMenuProvider>();
            counter.inputGroup = counter.gameObject.AddComponent<SocketLayoutGroup>();
            // The layout groups list the node's sockets in the same order as the operation's
            // receivers.
            counter.inputGroup.sockets = new List<AbstractBubbleSocket> { counter.amount, counter.count };
            counter.outputGroup = counter.gameObject.AddComponent<SocketLayoutGroup>();
            counter.outputGroup.sockets = new List<AbstractBubbleSocket> { counter.done };
            var log = Log("counted", out var last);
            Assert.True(EngineLoop.RunUntil(() => SelectionBubble.Registry.IsBubbleRegistered(last), 20));
            EngineLoop.Run(2);
            WiringManager.AddWire(press.onPress, counter.count);
            WiringManager.AddWire(counter.done, log.log);
            EngineLoop.Run(2);

            press.OnPress();
            EngineLoop.Run(2);
            Assert.Equal(1, counter.runs);
            // The count ran once, and the flow it passed on reached the log.
            Assert.Equal(new[] { "counted" }, messages);
        }
    }
}
