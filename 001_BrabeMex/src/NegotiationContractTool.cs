/*
 * Exposes a "finalize_contract" function tool to a language-model agent and, when the model calls
 * it, turns the call's arguments into five contract terms for the game. GetToolDefinition
 * describes the five string arguments. ExecuteTool parses a call, passes the three free-text
 * policies through LocalizeContractTerms, then hands all five terms to OnNegotiationReady
 * subscribers. Localization makes a second model request through the same Agent with a payload
 * from BuildOpenAIPayload, and reads the reply with ExtractResponseText and CleanJsonResponse.
 * Every step that can fail falls back to the untranslated text, so the tool still produces terms
 * when translation is unavailable.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;
using BRATAREL;

public class NegotiationContractTool : AgentTool
{
    /// <summary>
    /// The parameter order is rent, deposit, parking, sublet, cleaning. Subscribers receive the
    /// values by position, so a handler that lists them in another order gets them mismatched.
    /// </summary>
    public delegate void OnNegotiationReadyDelegate(string rent, string deposit, string parking, string sublet, string cleaning);

    public OnNegotiationReadyDelegate OnNegotiationReady;

    protected override string name => "finalize_contract";

    /// <summary>
    /// Builds a JSON-schema parameter object in which all five terms are required strings and extra
    /// properties are disallowed. It then wraps that object with the tool name and the instruction
    /// text that tells the model when to call the tool.
    /// </summary>
    public override JObject GetToolDefinition()
    {
        JObject function = new JObject
        {
            ["type"] = "object",
            ["properties"] = new JObject
            {
                ["rent"] = new JObject
                {
                    ["type"] = "string",
                    ["description"] =
                        "The negotiated monthly rent. Return only the numeric amount, without explanatory text."
                },
                ["deposit"] = new JObject
                {
                    ["type"] = "string",
                    ["description"] =
                        "The negotiated security deposit. Return only the numeric amount, without explanatory text.",
                },
                ["parking"] = new JObject
                {
                    ["type"] = "string",
                    ["description"] =
                        "The negotiated parking policy. Return a short, complete human-readable description of the agreed parking policy.",
                },
                ["sublet"] = new JObject
                {
                    ["type"] = "string",
                    ["description"] =
                        "The negotiated subletting policy. Return a short, complete human-readable description of the agreed subletting policy.",
                },
                ["cleaning"] = new JObject
                {
                    ["type"] = "string",
                    ["description"] =
                        "The negotiated cleaning policy. Return a short, complete human-readable description of the agreed cleaning policy.",
                }
            },
            ["required"] = new JArray { "rent", "deposit", "parking", "sublet", "cleaning" },
            ["additionalProperties"] = false,
        };

        // This description is the model-facing trigger rule: it tells the model to call the tool
        // instead of telling the player the contract is ready.
        return CreateBaseToolDefinition(
            name,
            "Internal tool for finalizing the negotiated contract. Use 'finalize_contract' whenever it is deemed that the contract negotiation has finished, or the terms of the contract are ready to be reviewed by the player to be signed upon. If at any point your response to the user would include getting the contract ready to sign or finalize, or the contract being ready to sign, execute this tool instead.",
            function
        );
    }

    public override async Task<string> ExecuteTool(Agent agent, JObject tool_call)
    {
        Debug.Log($"(Tool called)\n\n{tool_call["name"]}\n");

        // The call's "arguments" field is JSON text, so it is parsed a second time into an object.
        // A malformed string throws here before any term is read.
        JObject arguments = JObject.Parse(tool_call["arguments"].ToString());

        // Each term uses ?. so a missing key yields null instead of throwing. That null is passed
        // on like any other value.
        string rent = arguments["rent"]?.ToString();
        string deposit = arguments["deposit"]?.ToString();
        string parking = arguments["parking"]?.ToString();
        string sublet = arguments["sublet"]?.ToString();
        string cleaning = arguments["cleaning"]?.ToString();
        
        Debug.Log(
            "[Negotiation Contract Tool - Original]\n" +
            "Language: " + VXRLTranslationHandler.SelectedLanguage + "\n" +
            "Rent: " + rent + "\n" +
            "Deposit: " + deposit + "\n" +
            "Parking: " + parking + "\n" +
            "Sublet: " + sublet + "\n" +
            "Cleaning: " + cleaning
        );

        (parking, sublet, cleaning) = await LocalizeContractTerms(agent, parking, sublet, cleaning);
        
        // Only parking, sublet and cleaning pass through localization. Rent and deposit are
        // numeric amounts and are logged and forwarded unchanged.
        Debug.Log(
            "[Negotiation Contract Tool - Localized]\n" +
            "Language: " + VXRLTranslationHandler.SelectedLanguage + "\n" +
            "Rent: " + rent + "\n" +
            "Deposit: " + deposit + "\n" +
            "Parking: " + parking + "\n" +
            "Sublet: " + sublet + "\n" +
            "Cleaning: " + cleaning
        );

        // The event fires with the localized policies. If no handler is attached, the tool still
        // completes.
        OnNegotiationReady?.Invoke(rent, deposit, parking, sublet, cleaning);

        // The empty string is the tool's result for the caller. The terms reach the game only
        // through the event above.
        return string.Empty;
    }
    
    /// <summary>
    /// Returns the three policies translated into the selected language. It returns the inputs
    /// unchanged when the language is blank or English, the request throws, the response is null or
    /// has no text, or the reply cannot be parsed as JSON.
    /// </summary>
    private async Task<(string parking, string sublet, string cleaning)> LocalizeContractTerms(
        Agent agent,
        string parking,
        string sublet,
        string cleaning)
    {
        string language = VXRLTranslationHandler.SelectedLanguage;

        if (string.IsNullOrWhiteSpace(language))
        {
            Debug.LogWarning(
                "[Negotiation Contract Tool] Selected language is empty. Using original contract text."
            );

            return (parking, sublet, cleaning);
        }

        // English is compared case-insensitively, so "English" or "ENGLISH" also skip the request.
        if (string.Equals(language, "english", StringComparison.OrdinalIgnoreCase))
            return (parking, sublet, cleaning);

        // The language name is inserted into the instructions twice. The reply is constrained to a
        // bare JSON object with exactly the keys that are read back below.
        string systemPrompt =
            "You are a localization system for a lease negotiation application.\r\n" +
            "\r\n" +
            $"Translate the provided lease policy text into {language}.\r\n" +
            "\r\n" +
            "Return ONLY a valid JSON object in exactly this structure:\r\n" +
            "\r\n" +
            "{\r\n" +
            $"    \"parking\": \"...\",\r\n" +
            $"    \"sublet\": \"...\",\r\n" +
            $"    \"cleaning\": \"...\"\r\n" +
            "}\r\n" +
            "\r\n" +
            "Rules:\r\n" +
            $"- Write all three values in {language}.\r\n" +
            "- Preserve the exact negotiated meaning.\r\n" +
            "- Do not add any new conditions.\r\n" +
            "- Do not remove any conditions.\r\n" +
            "- Do not soften or strengthen any conditions.\r\n" +
            "- Do not explain the translation.\r\n" +
            "- Do not include markdown.\r\n" +
            "- Do not include code fences.\r\n" +
            "- Keep each policy concise and natural for a lease contract.";

        // Each policy is sent under its own label so the model can map it to the matching key in
        // its JSON reply.
        string userPrompt =
            "Parking:\r\n" +
            parking +
            "\r\n\r\n" +
            "Sublet:\r\n" +
            sublet +
            "\r\n\r\n" +
            "Cleaning:\r\n" +
            cleaning;

        // A temperature of 0.1 keeps the translation close to the source. A limit of 250 output
        // tokens leaves more room than the builder's default of 90 for three translated policies.
        JObject payload = BuildOpenAIPayload(
            systemPrompt: systemPrompt,
            userPrompt: userPrompt,
            temperature: 0.1f,
            maxTokens: 250,
            model: "gpt-4o-mini"
        );

        JObject openAIResponse = null;

        try
        {
            // use_messages is false and a custom payload is given, so this request carries the
            // translation prompt built here. Any exception is caught below and the original text
            // is kept.
            openAIResponse = await agent.FetchResponse(use_messages: false, custom_payload: payload);
        }
        catch (Exception exception)
        {
            Debug.LogError(
                "[Negotiation Contract Tool] " +
                $"Localization request failed: {exception}"
            );

            return (parking, sublet, cleaning);
        }

        if (openAIResponse == null)
        {
            Debug.LogWarning(
                "[Negotiation Contract Tool] Localization response was null. " +
                "Using original contract text."
            );

            return (parking, sublet, cleaning);
        }

        string responseText = ExtractResponseText(openAIResponse);

        if (string.IsNullOrWhiteSpace(responseText))
        {
            Debug.LogWarning(
                "[Negotiation Contract Tool] Localization response contained no text. " +
                "Using original contract text."
            );

            return (parking, sublet, cleaning);
        }

        Debug.Log(
            "[Negotiation Contract Tool] Raw localization response:\n" +
            responseText
        );

        // Strips code fences the model may wrap around its JSON despite the instructions, because
        // JObject.Parse does not accept them.
        string cleanedJson = CleanJsonResponse(responseText);

        try
        {
            JObject localized = JObject.Parse(cleanedJson);

            string localizedParking = localized["parking"]?.ToString();
            string localizedSublet = localized["sublet"]?.ToString();
            string localizedCleaning = localized["cleaning"]?.ToString();

            // Fallback is per field: a translated value that is missing or blank is replaced by
            // its original, so one bad field does not discard the other two translations.
            if (string.IsNullOrWhiteSpace(localizedParking))
                localizedParking = parking;

            if (string.IsNullOrWhiteSpace(localizedSublet))
                localizedSublet = sublet;

            if (string.IsNullOrWhiteSpace(localizedCleaning))
                localizedCleaning = cleaning;

            return (
                localizedParking,
                localizedSublet,
                localizedCleaning
            );
        }
        catch (Exception exception)
        {
            Debug.LogError(
                "[Negotiation Contract Tool] Could not parse localization JSON.\n" +
                $"Response:\n{responseText}\n\n" +
                $"Exception:\n{exception}"
            );

            return (parking, sublet, cleaning);
        }
    }

    /// <summary>
    /// Walks response["output"] in order and, within each item, its "content" array, returning the
    /// first non-blank "text" it finds. Null items and items without a content array are skipped.
    /// Null is returned when nothing qualifies.
    /// </summary>
    private string ExtractResponseText(JObject response)
    {
        JArray output = response["output"] as JArray;

        if (output == null)
            return null;

        foreach (JToken item in output)
        {
            if (item == null)
                continue;

            JArray content = item["content"] as JArray;

            if (content == null)
                continue;

            foreach (JToken contentItem in content)
            {
                string text = contentItem?["text"]?.ToString();

                if (!string.IsNullOrWhiteSpace(text))
                    return text;
            }
        }

        return null;
    }

    /// <summary>
    /// Trims the reply, strips a leading "```json" (any case) or a plain "```" fence and a trailing
    /// "```", then trims again. For example, "```json\n{...}\n```" loses 7 leading and 3 trailing
    /// characters and becomes "{...}". Text without fences is only trimmed.
    /// </summary>
    private string CleanJsonResponse(string response)
    {
        if (string.IsNullOrWhiteSpace(response))
            return response;

        string cleaned = response.Trim();

        // The "```json" check must come before the plain "```" check, or the language tag would be
        // left in front of the JSON.
        if (cleaned.StartsWith("```json", StringComparison.OrdinalIgnoreCase))
        {
            cleaned = cleaned.Substring(7);
        }
        else if (cleaned.StartsWith("```", StringComparison.OrdinalIgnoreCase))
        {
            cleaned = cleaned.Substring(3);
        }

        if (cleaned.EndsWith("```", StringComparison.OrdinalIgnoreCase))
        {
            cleaned = cleaned.Substring(
                0,
                cleaned.Length - 3
            );
        }

        return cleaned.Trim();
    }

    /// <summary>
    /// Puts a system message and a user message under "input" and adds temperature,
    /// "max_output_tokens" and model. Only the system prompt is trimmed. The defaults are a
    /// temperature of 0.85 and 90 tokens, which LocalizeContractTerms overrides.
    /// </summary>
    public JObject BuildOpenAIPayload(
        string systemPrompt,
        string userPrompt,
        float temperature = 0.85f,
        int maxTokens = 90,
        string model = "gpt-4o-mini"
    )
    {
        return new JObject
        {
            ["input"] = new JArray
            {
                new JObject
                {
                    ["role"] = "system",
                    ["content"] = systemPrompt.Trim()
                },
                new JObject
                {
                    ["role"] = "user",
                    ["content"] = userPrompt
                }
            },
            ["temperature"] = temperature,
            ["max_output_tokens"] = maxTokens,
            ["model"] = model
        };
    }
}
