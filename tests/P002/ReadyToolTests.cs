/*
 * Drives agent tools end to end: form and template data collection, yes/no, selection, answer
 * validation, continuation, a scripted dialog and statement integration. MakeTool sets up a user,
 * agent "Ana" and conversation, waits for them to initialise, then builds the tool and registers
 * it with the agent. Args builds the JSON arguments of a tool call, and Call runs one call and
 * returns the tool's reply text. Each test replaces the tool's events with fresh instances,
 * records what they raise and checks replies, events and state.
 */
using System.Collections.Generic;
using BRATAREL;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Program.Tests.P002
{
    public class ReadyToolTests : AgentRun
    {
        Agent agent;

        T MakeTool<T>(System.Action<T> configure = null) where T : AgentTool
        {
            MakeUser();
            agent = MakeAgent("Ana");
            var conversation = MakeConversation("Conversation", Vector3.zero, agent);
            Assert.True(Until(() => conversation.IsInitialized && agent.IsInitialized));
            var go = new GameObject(typeof(T).Name);
            // The tool is built inactive so that configure can set its private config before the
            // component starts.
            go.SetActive(false);
            T tool = go.AddComponent<T>();
            configure?.Invoke(tool);
            go.SetActive(true);
            // Registration comes after activation, so the agent receives a tool that already
            // carries its configuration.
            agent.RegisterTool(tool);
            return tool;
        }

        static JObject Args(params string[] pairs)
        {
            var args = new JObject();
            // Strings are read as name/value pairs; a trailing odd string is dropped, so
            // ("action", "start", "x") gives only {"action": "start"}.
            for (int i = 0; i + 1 < pairs.Length; i += 2) args[pairs[i]] = pairs[i + 1];
            return args;
        }

        [Fact]
        public void TheFormToolWalksItsFieldsAndCompletesOnlyWhenAllAreCollected()
        {
            var tool = MakeTool<DataCollectionTool>(t => Set(t, "config", new DataCollectionConfig { showToolOutputToUser = true }));
            int started = 0;
            JObject completed = null;
            tool.onTaskStarted = new UnityEvent();
            tool.onTaskStarted.AddListener(() => started++);
            tool.onTaskCompleted = new DataCollectionCompletedEvent();
            tool.onTaskCompleted.AddListener(j => completed = j);

            // The walk relies on the tool asking for email first and then city: start asks for
            // email, collecting email asks for city, and completing early fails, naming the
            // missing field.
            Assert.Contains("'form' tool", tool.GenerateAgentInstructions());
            Assert.Contains("collect field: email", Call(tool, agent, Args("action", "start", "field_name", "", "field_value", "")));
            Assert.Contains("collect field: city", Call(tool, agent, Args("action", "collect_field", "field_name", "email", "field_value", "a@b.c")));
            Assert.Equal("Cannot complete data collection. Missing required fields: city", Call(tool, agent, Args("action", "complete", "field_name", "", "field_value", "")));
            Call(tool, agent, Args("action", "collect_field", "field_name", "city", "field_value", "Oslo"));
            Call(tool, agent, Args("action", "complete", "field_name", "", "field_value", ""));

            // Only the start action raises onTaskStarted; the collect and complete calls that
            // follow do not raise it again.
            Assert.Equal(1, started);
            Assert.Equal("Oslo", (string)completed["city"]);
            Assert.Equal(new Dictionary<string, string> { ["email"] = "a@b.c", ["city"] = "Oslo" }, tool.GetCollectedData());
        }

        [Fact]
        public void TheTemplateToolTypesItsAnswersAndReportsTheFilledForm()
        {
            var tool = MakeTool<DataCollectionTool>(t =>
            {
                // The target object fixes each field's type: hasAllergies is a boolean,
                // whatAllergies a string and age a number.
                Set(t, "targetDataObject", new JObjectSerializable("{\"hasAllergies\": true, \"whatAllergies\": \"\", \"age\": 0}"));
                Set(t, "config", new DataCollectionConfig { silentCompletion = true });
            });
            JObject filled = null;
            tool.onDataCollectionCompleted = new DataCollectionCompletedEvent();
            tool.onDataCollectionCompleted.AddListener(j => filled = j);
            Assert.Equal("collect_data", (string)tool.GetToolDefinition()["name"]);

            // An answer that cannot be converted to the field's type is refused with an error, and
            // the field keeps its boolean type.
            Assert.StartsWith("Error: 'maybe' cannot be converted to boolean", Call(tool, agent, Args("action", "set_field", "field_name", "hasAllergies", "field_value", "maybe")));
            Assert.Equal(JTokenType.Boolean, tool.GetCurrentData()["hasAllergies"].Type);
            var multiple = Args("action", "set_multiple_fields", "field_name", "", "field_value", "");
            // fields_to_set is an object rather than a string, so it is added after Args; the
            // string "false" is expected to become the boolean false.
            multiple["fields_to_set"] = new JObject { ["hasAllergies"] = "false", ["whatAllergies"] = "none" };
            // With silentCompletion the call that finishes the form returns null, but
            // onDataCollectionCompleted still receives the filled object.
            Assert.Null(Call(tool, agent, multiple));

            // Collection counts as complete although age was never set by a call.
            Assert.True(tool.IsCollectionComplete());
            Assert.False((bool)filled["hasAllergies"]);
            Assert.Equal("none", (string)filled["whatAllergies"]);
        }

        [Fact]
        public void AYesNoAnswerRaisesItsEventAndUnclearAnswersCountTowardsTheLimit()
        {
            // Model grading is off and direct responses are on, so each classification reply is
            // the tool's own text and is returned straight from the call.
            var tool = MakeTool<YesNoTool>(t => Set(t, "config", new YesNoConfig { useModelGrading = false, useDirectToolResponse = true, respondToUserOnCompletion = true }));
            var heard = new List<string>();
            int limit = 0;
            tool.onYes = new YesSelectedEvent();
            tool.onYes.AddListener(a => heard.Add("yes:" + a));
            tool.onUndetermined = new YesNoUndeterminedEvent();
            tool.onUndetermined.AddListener(a => heard.Add("unclear:" + a));
            tool.onMaxAttemptsReached = new YesNoMaxAttemptsReachedEvent();
            tool.onMaxAttemptsReached.AddListener(n => limit = n);

            // Every unclear answer raises onUndetermined; the third one reaches the limit, raises
            // onMaxAttemptsReached with 3, and changes the reply.
            Assert.Equal("Please answer 'yes' or 'no'.", Call(tool, agent, Args("action", "classify_yes_no", "user_answer", "the weather", "rationale", "r")));
            Call(tool, agent, Args("action", "classify_yes_no", "user_answer", "hmm", "rationale", "r"));
            Assert.Equal("Max attempts reached without a clear yes/no.", Call(tool, agent, Args("action", "classify_yes_no", "user_answer", "purple", "rationale", "r")));
            // After the limit has been reached, a clear yes is still accepted and raises onYes
            // with the raw answer.
            Assert.Equal("Got it — yes.", Call(tool, agent, Args("action", "classify_yes_no", "user_answer", "yeah, go ahead", "rationale", "r")));

            Assert.Equal(new[] { "unclear:the weather", "unclear:hmm", "unclear:purple", "yes:yeah, go ahead" }, heard);
            Assert.Equal(3, limit);
        }

        [Fact]
        public void ASelectionByAliasRaisesThatOptionsEvent()
        {
            string picked = null, any = null;
            var options = new List<SelectionOption>
            {
                new SelectionOption { selection = "Tea", aliases = new[] { "chai" }, onSelected = new UnityEvent<string>() },
                new SelectionOption { selection = "Coffee", aliases = new[] { "espresso" }, onSelected = new UnityEvent<string>() }
            };
            // Only Coffee's event is listened to, so a filled picked shows that the matched
            // option's own event fired.
            options[1].onSelected.AddListener(a => picked = a);
            var tool = MakeTool<SelectionTool>(t =>
            {
                Set(t, "options", options);
                Set(t, "config", new SelectionConfig { useDirectToolResponse = true, respondToUserOnCompletion = true });
            });
            tool.onAnySelection = new SelectionAnyEvent();
            tool.onAnySelection.AddListener(a => any = a);

            Assert.Equal("Got it — Coffee.", Call(tool, agent, Args("action", "classify_selection", "user_answer", "an espresso please", "rationale", "r")));
            Assert.Equal("an espresso please", picked);
            // The option's event and onAnySelection both receive the user's full answer, not the
            // option's name.
            Assert.Equal("an espresso please", any);
        }

        [Fact]
        public void AnAnswerTheGraderAcceptsIsCorrectAndOneItRejectsIsNot()
        {
            var tool = MakeTool<AnswerValidationTool>(t => Set(t, "config", new AnswerValidationConfig { useDirectToolResponse = true, respondToUserOnCompletion = true }));
            var outcomes = new List<string>();
            tool.onCorrectAnswer = new AnswerValidationCorrectEvent();
            tool.onCorrectAnswer.AddListener(a => outcomes.Add("correct:" + a));
            tool.onIncorrectAnswer = new AnswerValidationIncorrectEvent();
            tool.onIncorrectAnswer.AddListener((a, why) => outcomes.Add("incorrect:" + a));

            // No model reply is set yet, so this answer is graded incorrect and onIncorrectAnswer
            // fires.
            Call(tool, agent, Args("action", "validate_answer", "user_answer", "blue", "rationale", "r"));
            // A grading reply with isCorrect true makes the next answer correct and produces the
            // completion text.
            ModelSays("{\"isCorrect\": true, \"reason\": \"matches\"}");
            Assert.Equal("Correct! Answer validation complete.", Call(tool, agent, Args("action", "validate_answer", "user_answer", "red", "rationale", "r")));

            Assert.Equal(new[] { "incorrect:blue", "correct:red" }, outcomes);
        }

        [Fact]
        public void ApprovedContinuationRaisesItsEvent()
        {
            var tool = MakeTool<ContinuationTool>();
            int approved = 0;
            tool.onContinuationApproved = new ContinuationApprovedEvent();
            tool.onContinuationApproved.AddListener(() => approved++);

            // Disapproving leaves the counter at 0; only approve_continuation raises
            // onContinuationApproved.
            Call(tool, agent, Args("action", "disapprove_continuation", "rationale", "a question is open"));
            Assert.Equal(0, approved);
            Call(tool, agent, Args("action", "approve_continuation", "rationale", "ready"));
            Assert.Equal(1, approved);
        }

        [Fact]
        public void AScriptedBranchIsSpokenInOrderAndTheMainScriptResumesAfterIt()
        {
            var tool = MakeTool<SequentialDialogTool>();
            // A conditional question carries branches keyed by answer, and each branch holds its
            // own list of follow-up lines.
            var question = new DialogItem { text = "Are you hurt?", isConditionalQuestion = true };
            question.conditionalBranches.Add(new DialogBranch { condition = "yes", followUp = new List<DialogItem> { new DialogItem { text = "Where?" }, new DialogItem { text = "How bad?" } } });
            question.conditionalBranches.Add(new DialogBranch { condition = "no", followUp = new List<DialogItem> { new DialogItem { text = "Good." } } });
            tool.SetDialogItems(new List<DialogItem> { question, new DialogItem { text = "Let's begin." } });
            // go_off_script false asks the tool for the next scripted line.
            var next = new JObject { ["go_off_script"] = false };

            // The answer is recorded before any call, so the first call gives the "yes" branch's
            // first line instead of the question. Once the branch is used up, the main script
            // resumes with "Let's begin."
            tool.RecordConditionalResponse("yes");
            Assert.Equal(new[] { "Where?", "How bad?", "Let's begin." }, new[] { Call(tool, agent, next), Call(tool, agent, next), Call(tool, agent, next) });
        }

        [Fact]
        public void AFinishedScriptStaysFinishedAndDoesNotStartOver()
        {
            var tool = MakeTool<SequentialDialogTool>();
            tool.SetDialogItems(new List<DialogItem> { new DialogItem { text = "Hello." }, new DialogItem { text = "Goodbye." } });
            var next = new JObject { ["go_off_script"] = false };

            // Once the items run out, each further call returns the same end message, and the
            // script does not restart from "Hello."
            Assert.Equal(new[] { "Hello.", "Goodbye.", "No more dialog items.", "No more dialog items." },
                new[] { Call(tool, agent, next), Call(tool, agent, next), Call(tool, agent, next), Call(tool, agent, next) });
            Assert.False(tool.HasUnusedItems());
        }

        [Fact]
        public void StatementsCountAsIntegratedOnlyWhenTheyMatchAndAllOfThemCompleteTheTool()
        {
            var tool = MakeTool<StatementIntegrationTool>(t => Set(t, "targetStatements", new List<string> { "Wash your hands.", "Wear gloves." }));
            int completed = 0;
            tool.onStatementIntegrationCompleted = new StatementIntegrationCompletedEvent();
            tool.onStatementIntegrationCompleted.AddListener(() => completed++);

            // "Eat lunch." is not a target statement, so it does not count towards completion.
            Call(tool, agent, Args("action", "mark_integrated", "statement", "Eat lunch."));
            Call(tool, agent, Args("action", "mark_integrated", "statement", "Wash your hands."));
            Assert.Equal(0, completed);
            var both = Args("action", "mark_multiple_integrated", "statement", "");
            // statements is an array, so it is added after Args; it marks the second target, which
            // makes both targets integrated.
            both["statements"] = new JArray("Wear gloves.");
            Call(tool, agent, both);

            Assert.Equal(1, completed);
            Assert.StartsWith("Statement integration complete.", Call(tool, agent, Args("action", "check_status", "statement", "")));
            // check_status reports completion without raising the completed event a second time.
            Assert.Equal(1, completed);
        }
    }
}
