/*
 * Handles a student's question as a countdown of user turns. While more than one turn remains,
 * each input uses up one and is sent on as a networked prompt. The last input sets the count to
 * zero, which makes IsComplete true. It then asks the conversation manager for a short closing
 * reply, using a request built from the student profile's system prompt and a fixed closing
 * instruction.
 */
using System;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using UnityEngine;
using BRATAREL;
using BrabeMex.AI;
using Photon.Pun;
using CW.Common;

public class QuestionConversationMode : IConversationMode
{
    private readonly LabsAIConversationInterfaceBase conversationInterface;
    private readonly AIStudentProfileSO studentProfile;
    private readonly AIConversationParticipant userParticipant;

    private int continuationsRemaining;

    /// <summary>
    /// With a count of zero or less the mode starts complete.
    /// </summary>
    public bool IsComplete => continuationsRemaining <= 0;

    public QuestionConversationMode(
        LabsAIConversationInterfaceBase conversationInterface,
        AIStudentProfileSO studentProfile,
        AIConversationParticipant userParticipant,
        int continuationCount = 1)
    {
        this.conversationInterface = conversationInterface;
        this.studentProfile = studentProfile;
        this.userParticipant = userParticipant;

        continuationsRemaining = continuationCount;
    }

    public async Task HandleInput(
        string inputText,
        AIConversationManager conversationManager)
    {
        // With continuationCount 3, the first input leaves 2 and is forwarded, the second leaves 1
        // and is forwarded, and the third takes the closing branch.
        if (continuationsRemaining > 1)
        {
            continuationsRemaining--;

            conversationInterface.SendPromptRequestNetworked(PhotonNetwork.LocalPlayer, inputText, false);
        }
        else
        {
            continuationsRemaining = 0;

            string finalPrompt =
                "Your question has been answered. " +
                "Now say a short, natural closing response � something a student might say to show they understood, like �okay, that makes sense� or �got it, thanks.� " +
                "Keep it brief and don�t repeat the question.";

            // The 40-token cap keeps the closing reply brief, below the builder's default of 90.
            var openAIPayload = BuildOpenAIPayload(
                systemPrompt: studentProfile.GetSystemPrompt(),
                userPrompt: finalPrompt,
                temperature: 0.85f,
                maxTokens: 40,
                model: "gpt-4o-mini"
            );

            await conversationManager.GetResponse(inputText, userParticipant, null, null, openAIPayload, null, false, false);
        }
    }

    private JObject BuildOpenAIPayload(
        string systemPrompt,
        string userPrompt,
        float temperature = 0.85f,
        int maxTokens = 90,
        string model = "gpt-4o-mini")
    {
        // Builds the request body in the OpenAI Responses API shape: an "input" list of role and
        // content messages, plus temperature, max_output_tokens and model. Only the system prompt
        // is trimmed.
        return new JObject
        {
            ["input"] = new JArray
            {
                new JObject { ["role"] = "system", ["content"] = systemPrompt.Trim() },
                new JObject { ["role"] = "user", ["content"] = userPrompt }
            },
            ["temperature"] = temperature,
            ["max_output_tokens"] = maxTokens,
            ["model"] = model
        };
    }
}
