/*
 * Drives the Portico visual scripting units without a saved graph. Each unit is defined by hand,
 * wired with ConnectToValid and run through a Flow on a GraphReference owned by a throwaway
 * GraphHost. Probe units sit at the ends of flows to count entries and capture the value wired
 * into them, so a test can check both that an output fired and what it carried. One test follows
 * initialization from a branch unit to the event unit. The other chains the three completion units
 * and the return unit against a running session.
 */
using GarbeNix;
using GarbeNix.Reporting.Statements;
using GarbeNix.VisualScripting;
using Unity.VisualScripting;
using UnityEngine;
using Xunit;

namespace Program.Tests.P004
{
    public class VisualScriptingTests : PorticoRun
    {
        private sealed class GraphHost : MonoBehaviour { }

        // A node the flows lead to: it counts its entries and reads the value wired to it.
        private sealed class Probe : Unit
        {
            public ControlInput Enter;
            public ValueInput Value;
            public int Count;
            public object Last;

            /// <summary>
            /// Each entry also pulls the connected value at that moment, so Last holds what the
            /// upstream unit offered when it fired. Returning null ends the flow here.
            /// </summary>
            protected override void Definition()
            {
                Enter = ControlInput(nameof(Enter), flow =>
                {
                    Count++;
                    Last = flow.GetValue(Value);
                    return null;
                });
                Value = ValueInput<object>(nameof(Value));
            }
        }

        private static T Defined<T>(T unit) where T : Unit
        {
            // Define runs Definition to create the ports. Until then the port fields stay
            // unassigned and cannot be connected.
            unit.Define();
            return unit;
        }

        private GraphReference NewGraph()
        {
            GraphReference graph = null;
            OnLoop(() => graph = GraphReference.New(new GameObject("Graph").AddComponent<GraphHost>()));
            return graph;
        }

        [Fact]
        public void InitializeFlowRunsAndTheEventNodeHearsTheResult()
        {
            Launch();
            var graph = NewGraph();
            var onInitialized = Defined(new OnPorticoInitializedEvent());
            var heard = Defined(new Probe());
            onInitialized.trigger.ConnectToValid(heard.Enter);
            heard.Value.ConnectToValid(onInitialized.Success);
            // The event unit starts listening before the flow runs, so that it hears the result of
            // the initialization triggered below.
            onInitialized.StartListening(graph);

            var available = Defined(new IsAvailableBranchNode());
            var initialize = Defined(new InitializePorticoNode());
            var done = Defined(new Probe());
            available.True.ConnectToValid(initialize.Initialize);
            initialize.OnInitialized.ConnectToValid(done.Enter);
            done.Value.ConnectToValid(initialize.Success);

            // The availability branch reaches InitializePortico only through its True output. done
            // fires once initialization has finished.
            OnLoop(() => Flow.New(graph).Run(available.enter));
            Assert.True(EngineLoop.RunUntil(() => done.Count > 0));
            // The extra frames confirm that the event unit fired only once.
            EngineLoop.Run(30);

            Assert.Equal(true, done.Last);
            Assert.Equal(1, heard.Count);
            Assert.Equal(true, heard.Last);
            var flow = Flow.New(graph);
            // Value units are read from a fresh flow after initialization and report the session's
            // state.
            Assert.True(flow.GetValue<bool>(Defined(new IsAvailableNode()).Output));
            Assert.True(flow.GetValue<bool>(Defined(new IsInitializedNode()).Output));
            Assert.Equal("Fire Drill", flow.GetValue<string>(Defined(new ModuleNameNode()).Output));
            Assert.True(flow.GetValue<double>(Defined(new SessionDurationNode()).Output) > 0);
        }

        [Fact]
        public void ReportingFlowsSendTheirStatementsAndReturnToTheLauncher()
        {
            var graph = NewGraph();
            var initialized = Defined(new IsInitializedBranchNode());
            var notYet = Defined(new Probe());
            initialized.False.ConnectToValid(notYet.Enter);
            OnLoop(() => Flow.New(graph).Run(initialized.enter));
            // Before any session exists, the branch takes its False output immediately.
            Assert.Equal(1, notYet.Count);

            StartSession();
            Assert.True(RunUntilReceived(2));

            var withScore = Defined(new SendCompletionWithScoreNode());
            var withResult = Defined(new SendCompletionWithResultNode());
            var plain = Defined(new SendCompletionNode());
            var sent = Defined(new Probe());
            // Chaining through OnSent means a single run sends the score, then the result, then
            // the plain completion. These become statements 3 to 5.
            withScore.OnSent.ConnectToValid(withResult.Send);
            withResult.OnSent.ConnectToValid(plain.Send);
            plain.OnSent.ConnectToValid(sent.Enter);
            sent.Value.ConnectToValid(plain.SendSuccess);
            // Unconnected inputs take their values from this default or from values set directly
            // on the flow.
            withResult.Result.SetDefaultValue(new Result { Completion = false });
            var flow = Flow.New(graph);
            flow.SetValue(withScore.Score, 0.25f);
            flow.SetValue(plain.Success, false);

            OnLoop(() => flow.Run(withScore.Send));
            Assert.True(EngineLoop.RunUntil(() => sent.Count > 0));

            Assert.Equal(true, sent.Last);
            Assert.True(flow.GetValue<bool>(withScore.SendSuccess));
            Assert.True(flow.GetValue<bool>(withResult.Success));
            var results = System.Array.ConvertAll(Received, s => s["result"]);
            // Indices 2 to 4 are the three sends after Launched and Initialized: the score as
            // scaled 0.25, the given result with completion false and no score, and success false.
            Assert.Equal(0.25f, (float)results[2]["score"]["scaled"]);
            Assert.False((bool)results[3]["completion"]);
            Assert.Null(results[3]["score"]);
            Assert.False((bool)results[4]["success"]);

            var returnNode = Defined(new ReturnToPorticoAppNode());
            OnLoop(() => flow.Run(returnNode.Invoke));
            Assert.True(EngineLoop.RunUntil(() => EngineLoop.QuitRequested));
            // After the return unit runs, the engine is asked to quit and Terminated is the sixth
            // statement.
            Assert.Equal("Terminated", ReceivedVerbs[5]);
        }
    }
}
