/*
 * Describes a conversation flow as JSON-mapped classes: a definition names its start step and
 * lists steps, and each step carries its text, an optional resource URL, a terminal flag, outgoing
 * transitions (or the older quick replies) and optional re-ask settings. Steps point to each other
 * through NextStepKey values that are meant to match another step's Key.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Nop.Plugin.Misc.InstagramAutomation.Services.Flows
{
    public class FlowDefinition
    {
        [JsonPropertyName("startStepKey")]
        public string StartStepKey { get; set; }

        /// <summary>
        /// Starts as an empty list when the object is built in code or when the JSON omits the
        /// property; an explicit null in the JSON still yields null.
        /// </summary>
        [JsonPropertyName("steps")]
        public List<FlowStep> Steps { get; set; } = new List<FlowStep>();
    }

    public class FlowReask
    {
        [JsonPropertyName("enabled")]
        public bool Enabled { get; set; }

        [JsonPropertyName("afterMinutes")]
        public int AfterMinutes { get; set; }

        [JsonPropertyName("retries")]
        public int Retries { get; set; }

        [JsonPropertyName("closingText")]
        public string ClosingText { get; set; }

        /// <summary>
        /// Defaults to an empty list, so a re-ask block without attempts deserializes with zero
        /// entries rather than null.
        /// </summary>
        [JsonPropertyName("attempts")]
        public List<FlowReaskAttempt> Attempts { get; set; } = new List<FlowReaskAttempt>();
    }

    public class FlowQuickReply
    {
        [JsonPropertyName("label")]
        public string Label { get; set; }

        [JsonPropertyName("payload")]
        public string Payload { get; set; }

        [JsonPropertyName("nextStepKey")]
        public string NextStepKey { get; set; }

        /// <summary>
        /// Unlike FlowTransition.Expected, this list defaults to empty when the JSON omits it.
        /// </summary>
        [JsonPropertyName("expected")]
        public List<string> Expected { get; set; } = new List<string>();
    }

    public class FlowStep
    {
        [JsonPropertyName("key")]
        public string Key { get; set; }

        [JsonPropertyName("text")]
        public string Text { get; set; }

        [JsonPropertyName("resourceUrl")]
        public string ResourceUrl { get; set; }

        [JsonPropertyName("isTerminal")]
        public bool IsTerminal { get; set; }

        /// <summary>
        /// Older stored shape; the parser upcasts it into Transitions and clears it.
        /// </summary>
        [JsonPropertyName("quickReplies")]
        public List<FlowQuickReply> QuickReplies { get; set; }

        /// <summary>
        /// Has no initializer, so it is null when the JSON omits it; check for null before
        /// iterating.
        /// </summary>
        [JsonPropertyName("transitions")]
        public List<FlowTransition> Transitions { get; set; }

        /// <summary>
        /// Null when the step has no re-ask block.
        /// </summary>
        [JsonPropertyName("reask")]
        public FlowReask Reask { get; set; }
    }

    public class FlowTransition
    {
        /// <summary>
        /// "text" or "button".
        /// </summary>
        [JsonPropertyName("mode")]
        public string Mode { get; set; }

        [JsonPropertyName("label")]
        public string Label { get; set; }

        /// <summary>
        /// Null, not empty, when the JSON omits it.
        /// </summary>
        [JsonPropertyName("expected")]
        public List<string> Expected { get; set; }

        [JsonPropertyName("payload")]
        public string Payload { get; set; }

        /// <summary>
        /// Should name the Key of a step in the same definition.
        /// </summary>
        [JsonPropertyName("nextStepKey")]
        public string NextStepKey { get; set; }

        /// <summary>
        /// Library button the transition was picked from, if any.
        /// </summary>
        [JsonPropertyName("catalogButtonId")]
        public int? CatalogButtonId { get; set; }
    }

    public class FlowReaskAttempt
    {
        [JsonPropertyName("text")]
        public string Text { get; set; }

        /// <summary>
        /// Library re-ask phrase the text was picked from, if any.
        /// </summary>
        [JsonPropertyName("phraseId")]
        public int? PhraseId { get; set; }
    }
}
