using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Nop.Plugin.Misc.InstagramAutomation.Services.Flows
{
    /// <summary>
    /// The `stateJson` column, parsed. Carries the step key the student is
    /// currently on AND the per-step re-ask / mismatch bookkeeping.
    /// </summary>
    public class FlowConversationState
    {
        [JsonPropertyName("step")]
        public string Step { get; set; }

        [JsonPropertyName("reaskAttempt")]
        public int ReaskAttempt { get; set; }

        [JsonPropertyName("lastReaskAtUtc")]
        public DateTime? LastReaskAtUtc { get; set; }

        [JsonPropertyName("mismatchCount")]
        public int MismatchCount { get; set; }

        /// <summary>
        /// The surface form the student used to reach this step.
        /// </summary>
        [JsonPropertyName("arrivalAnswer")]
        public string ArrivalAnswer { get; set; }

        /// <summary>
        /// Parses `json`. Returns a fresh state at `stepKey` when the column
        /// is blank AND when the stored `Step` does not match `stepKey`.
        /// Never throws on malformed JSON -- a corrupt blob is treated as a
        /// fresh state.
        /// </summary>
        public static FlowConversationState Parse( string json, string stepKey )
        {
            if ( !string.IsNullOrWhiteSpace( json ) )
            {
                // Only JsonException is caught; a blank or malformed column both end in a fresh
                // state at stepKey instead of failing the conversation.
                try
                {
                    var parsed = JsonSerializer.Deserialize<FlowConversationState>( json, _options );
                    // A blob stored for a different step is discarded, so re-ask and mismatch
                    // counters never carry over from one step to the next.
                    if ( parsed != null && string.Equals( parsed.Step, stepKey, StringComparison.Ordinal ) )
                        return parsed;
                }
                catch ( JsonException )
                {
                    // corrupt blob -> fall through to a fresh state
                }
            }

            // A fresh state starts with zero re-ask attempts and zero mismatches.
            return new FlowConversationState { Step = stepKey };
        }

        public string Serialize( ) =>
            JsonSerializer.Serialize( this, _options );

        /// <summary>
        /// A fresh serialized state addressed at `stepKey`.
        /// </summary>
        public static string FreshFor( string stepKey ) =>
            new FlowConversationState { Step = stepKey }.Serialize( );

        /// <summary>
        /// A fresh serialized state addressed at `stepKey` that also carries
        /// the arrival answer.
        /// </summary>
        public static string FreshFor( string stepKey, string arrivalAnswer ) =>
            new FlowConversationState
            {
                Step = stepKey,
                ArrivalAnswer = arrivalAnswer
            }.Serialize( );

        /// <summary>
        /// Case-insensitive reading accepts blobs written with any property casing; null members
        /// are left out when writing, so ArrivalAnswer and LastReaskAtUtc only appear once set.
        /// </summary>
        private static readonly JsonSerializerOptions _options = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
        };
    }
}
