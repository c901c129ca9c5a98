/*
 * Steps an agent through a scripted list of dialog items and exposes the choice as a single model
 * tool, get_next_dialog_item, whose only argument, go_off_script, says whether the next line comes
 * from the script or from the model. ExecuteTool returns the text of the item under the cursor
 * (currentDialogItem) and moves the cursor on through GetNextDialogItem, unless the model went off
 * script. RecordConditionalResponse moves the cursor into a branch's follow-ups and pushes the
 * question onto dialogStack. GetNextDialogItem walks that stack to continue inside the branch and
 * to rejoin the main list after the question. Reset and SetDialogItems rewind the cursor, and
 * runtime audio clips on every item are destroyed when the component is destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Events;
using System.Threading.Tasks;
using NaughtyAttributes;
using CW.Common;


namespace BRATAREL
{


    public class SequentialDialogTool : AgentTool
    {
        /// <summary>
        /// True when the item last returned by ExecuteTool has type "q"; Reset clears it.
        /// </summary>
        public bool IsWaitingForFollowUp => isWaitingForFollowUp;
        /// <summary>
        /// Holds the go_off_script value from the latest ExecuteTool call; Reset leaves it
        /// unchanged.
        /// </summary>
        public bool GoOffScript => goOffScript;

        protected override string name => "get_next_dialog_item";

        /// <summary>
        /// Main sequence, walked in index order; follow-up items live inside each item's
        /// conditionalBranches rather than in this list.
        /// </summary>
        [SerializeField]
        private List<DialogItem> dialogItems = new List<DialogItem>();
        /// <summary>
        /// Questions whose branch was taken, newest on top; RecordConditionalResponse pushes,
        /// nothing here pops, and only Reset empties it.
        /// </summary>
        private Stack<DialogItem> dialogStack = new Stack<DialogItem>();
        /// <summary>
        /// Cursor on the item ExecuteTool will speak next; null means an empty list or a finished
        /// script.
        /// </summary>
        public DialogItem currentDialogItem;
        private bool isWaitingForFollowUp = false;
        private bool goOffScript = false;

        [SerializeField]
        private UnityEvent onAllItemsCompleted;

        [SerializeField]
        private Agent agent;

        private void Awake()
        {
            // With an empty list the cursor stays null, as it does once the script is finished.
            if (dialogItems != null && dialogItems.Count > 0)
            {
                currentDialogItem = dialogItems[0];
            }
        }

        /// <summary>
        /// Editor-time hook that fills in a missing agent reference from an Agent on the same
        /// GameObject.
        /// </summary>
        private void OnValidate()
        {
            if (agent == null)
            {
                agent = GetComponent<Agent>();
            }
        }

        /// <summary>
        /// Keeps the caller's list object itself, so later edits to it are seen, then rewinds the
        /// cursor and clears branch state.
        /// </summary>
        public void SetDialogItems(List<DialogItem> items)
        {
            dialogItems = items;
            Reset();
        }

        /// <summary>
        /// Branch follow-ups are checked before the main list; the branch holding the current item
        /// continues, and a finished branch resumes after its parent.
        /// </summary>
        public DialogItem GetNextDialogItem()
        {
            // Check for conditional branches first
            var item = currentDialogItem;
            // Stack enumeration runs newest first. Example: main [A,B], A's "yes" branch [A1,A2],
            // A pushed. From A1 the index is 0, so A2 is returned. From A2 the branch is finished,
            // item becomes A, and the main lookup below returns B.
            foreach (var parentItem in dialogStack)
            {
                // Parents without branches cannot hold the current item.
                if (parentItem.conditionalBranches == null)
                    continue;
                foreach (var branch in parentItem.conditionalBranches)
                {
                    // Continue within the branch that holds the current item
                    int branchIndex = branch.followUp != null ? branch.followUp.IndexOf(item) : -1;
                    if (branchIndex < 0)
                        continue;
                    // The next follow-up in the same branch wins over anything in the main list.
                    if (branchIndex < branch.followUp.Count - 1)
                        return branch.followUp[branchIndex + 1];
                    // Branch finished: carry on after its parent
                    item = parentItem;
                    // Only one branch of this parent can hold the item. The outer loop goes on
                    // with the parent as item, so an enclosing branch can resume after a nested
                    // one.
                    break;
                }
            }

            // Then check the main sequence
            if (currentDialogItem == null)
                return null;

            // Uses item, not the cursor, so a finished branch continues after its parent question
            // in the main list.
            int currentIndex = dialogItems.IndexOf(item);
            if (currentIndex >= 0 && currentIndex < dialogItems.Count - 1)
            {
                return dialogItems[currentIndex + 1];
            }

            // Reached at the last main item, or when item is not in the main list at all.
            return null;
        }

        /// <summary>
        /// Does nothing unless the cursor is on a conditional question. Otherwise it enters the
        /// first matching branch and leaves later branches untried.
        /// </summary>
        public void RecordConditionalResponse(string response)
        {
            if (currentDialogItem == null || !currentDialogItem.isConditionalQuestion)
                return;

            // Find matching branch based on response
            if (currentDialogItem.conditionalBranches != null)
            {
                foreach (var branch in currentDialogItem.conditionalBranches)
                {
                    // Branches are tried in list order, so when several could match, the earlier
                    // one decides.
                    if (ShouldActivateBranch(branch, response))
                    {
                        // We found a matching branch, update the stack and current item
                        dialogStack.Push(currentDialogItem);
                        // With no follow-ups the parent is still pushed, but the cursor stays on
                        // the question.
                        if (branch.followUp != null && branch.followUp.Count > 0)
                        {
                            currentDialogItem = branch.followUp[0];
                        }
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Only the condition is lower-cased, so the response is searched case-sensitively.
        /// Example: condition "Yes" with response "yes please" matches through the "yes" case, and
        /// condition "blue" matches any response containing "blue".
        /// </summary>
        private bool ShouldActivateBranch(DialogBranch branch, string parentResponse)
        {
            if (string.IsNullOrEmpty(branch.condition))
                return false;

            switch (branch.condition.ToLower())
            {
                case "yes":
                    return parentResponse.Contains("yes") || parentResponse.Contains("true") || parentResponse.Contains("1");
                case "no":
                    return parentResponse.Contains("no") || parentResponse.Contains("false") || parentResponse.Contains("0");
                case "skip":
                    // A "skip" branch never activates from a response.
                    return false;
                default:
                    return parentResponse.Contains(branch.condition.ToLower());
            }
        }


        /// <summary>
        /// The schema requires go_off_script and forbids any other argument, so each call carries
        /// exactly that one boolean.
        /// </summary>
        public override JObject GetToolDefinition()
        {
            // First, build the properties object
            var properties = new JObject
            {
                ["go_off_script"] = new JObject
                {
                    ["type"] = "boolean",
                    ["description"] = "False to indicate that the agent's next line should continue the pre-scripted dialog sequence, true to indicate that the next line should be generated by the agent"
                }
            };

            // Then create the parameters object with proper structure
            var parameters = new JObject
            {
                ["type"] = "object",
                ["properties"] = properties,
                ["required"] = new JArray() { "go_off_script" },
                ["additionalProperties"] = false
            };

            // Finally, use CreateBaseToolDefinition to wrap it all
            return CreateBaseToolDefinition(
                name,
                "Determine whether to continue the scripted dialog or respond to user input. " +
                "Set go_off_script to false to continue the scripted sequence, or true if the user's message " +
                "requires a custom response (questions, clarifications, digressions, or misunderstandings " +
                "that can't be resolved by continuing the script.",
                parameters
            );
        }

        /// <summary>
        /// Returns the current line and then advances, so the returned text and the follow-up flag
        /// both describe the item just handed out.
        /// </summary>
        public override async Task<string> ExecuteTool(Agent agent, JObject tool_call)
        {
            Debug.Log("ExecuteTool");
            var argsString = tool_call["arguments"].ToString();
            // The arguments value is a JSON string, so it is parsed into an object before it is
            // read.
            var args = JObject.Parse(argsString);
            Debug.Log("0");
            // A missing argument counts as staying on script.
            goOffScript = args["go_off_script"]?.Value<bool>() ?? false;
            Debug.Log("1");
            Debug.Log("2");
            Debug.Log("3");
            Debug.Log("4");
            Debug.Log("5");
            Debug.Log("6");
            Debug.Log("7");
            // Computed from the item being returned, before the cursor moves.
            isWaitingForFollowUp = currentDialogItem?.type == "q";
            Debug.Log("8");
            // Captured before the advance; at the end of the script the fixed message is returned
            // and the cursor stays null.
            var nextText = currentDialogItem?.text ?? "No more dialog items.";

            // Off script, the cursor stays put, so the same item is offered on the next call.
            if (!goOffScript)
            {
                currentDialogItem = GetNextDialogItem();
            }

            Debug.Log("9");
            return nextText;
        }

        /// <summary>
        /// True while the cursor is set; with a null cursor GetNextDialogItem also yields null.
        /// </summary>
        public bool HasUnusedItems()
        {
            return currentDialogItem != null || GetNextDialogItem() != null;
        }

        /// <summary>
        /// Rewinds to the first main item and forgets taken branches. The go_off_script state is
        /// not reset.
        /// </summary>
        public void Reset()
        {
            currentDialogItem = dialogItems != null && dialogItems.Count > 0 ? dialogItems[0] : null;
            isWaitingForFollowUp = false;
            dialogStack.Clear();
        }


        public DialogItem GetCurrentDialogItem()
        {
            return currentDialogItem;
        }

        public Agent GetAgent()
        {
            return agent;
        }

        public void CleanupRuntimeAudioClips()
        {
            // Clean up all items in the main sequence
            CleanupDialogItemAudio(dialogItems);
        }

        /// <summary>
        /// Walks the main list and, recursively, every branch's follow-ups, destroying each item's
        /// audio clip.
        /// </summary>
        private void CleanupDialogItemAudio(List<DialogItem> items)
        {
            if (items == null) return;

            foreach (var item in items)
            {
                // Destroy the audio clip if it exists
                if (item.audioClip != null)
                {
                    Destroy(item.audioClip);
                    // Clearing the reference makes a second cleanup pass skip this item.
                    item.audioClip = null;
                }

                // Recursively clean up conditional branches
                if (item.conditionalBranches != null)
                {
                    foreach (var branch in item.conditionalBranches)
                    {
                        CleanupDialogItemAudio(branch.followUp);
                    }
                }
            }
        }

        /// <summary>
        /// Releases the clips together with the component.
        /// </summary>
        private void OnDestroy()
        {
            CleanupRuntimeAudioClips();
        }

        /// <summary>
        /// Supplies the cursor item's text as extra context, or null when there is none to report.
        /// </summary>
        public override string GetAdditionalSystemMessage(Agent agent, JObject tool_call)
        {
            string lastStatement = GetLastAgentStatement(agent);
            if (!string.IsNullOrEmpty(lastStatement))
            {
                return "AGENT'S Previous STATEMENT: " + lastStatement;
            }
            return null;
        }

        private string GetLastAgentStatement(Agent agent)
        {
            // Check if we have a current dialog item with text
            if (currentDialogItem != null && !string.IsNullOrEmpty(currentDialogItem.text))
            {
                return currentDialogItem.text;
            }
            return null;
        }


        /// <summary>
        /// Inspector button that runs ExecuteTool once with go_off_script false, advancing the
        /// cursor exactly as a model call would.
        /// </summary>
        [Button]
        public void OpeningStatement()
        {
            Debug.Log("OpeningStatement");
            var toolCallResult = new JObject();
            toolCallResult["name"] = name;
            toolCallResult["call_id"] = Guid.NewGuid().ToString();
            var args = new JObject();
            args["go_off_script"] = false;
            args["conditional_response"] = "no";
            // Stored as a JSON string because ExecuteTool parses arguments from text.
            toolCallResult["arguments"] = args.ToString();
            // The task is discarded. The returned text goes nowhere; only the cursor and flag
            // changes remain.
            _ = ExecuteTool(agent, toolCallResult);
        }

        /// <summary>
        /// User message sent by ForceToolUsage in place of real user input.
        /// </summary>
        [SerializeField]
        private string testString = "Hello!";

        /// <summary>
        /// Plays the current item's audio clip when a current item is set.
        /// </summary>
        public void ForceToolUsage(string forcePrompt = null)
        {
            // Without an agent nothing is played or requested.
            if (agent == null)
            {
                Debug.LogError("Agent is not assigned to SequentialDialogTool");
                return;
            }

            if (currentDialogItem != null)
            {
                agent.PlayResponse(currentDialogItem.audioClip, true);
            }
            // Starts the agent's end-of-response coroutine with a fresh completion source that
            // nothing else here observes, and does not wait for it.
            StartCoroutine(agent.WaitForResponseEndCoroutine(new TaskCompletionSource<bool>()));


            // Request extras: a system message carrying the cursor item's text, the test string as
            // the user turn, and a fixed model name.
            var additionalInputs = new JObject
            {
                ["input"] = new JArray
                {
                    new JObject
                    {
                        ["role"] = "system",
                        ["content"] = "Agent's Previous Statement: " + GetLastAgentStatement(agent)
                    },
                    new JObject
                    {
                        ["role"] = "user",
                        ["content"] = testString
                    }
                },

                ["model"] = "gpt-4o"
            };


            // Sent immediately, in the same call that started audio playback.
            agent.GetResponse(null, null, null, true, additionalInputs);
        }
    }
}
