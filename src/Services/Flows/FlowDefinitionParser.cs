using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Nop.Plugin.Misc.InstagramAutomation.Services.Flows;

/// <summary>
/// Default implementation of <see cref="IFlowDefinitionParser"/>. Thread-safe and stateless.
/// </summary>
public class FlowDefinitionParser : IFlowDefinitionParser
{
    #region Constants (administrative edit bounds)

    /// <summary>
    /// Maximum allowed steps in one flow (administrative edit; not UI configurable).
    /// </summary>
    private const int MaxSteps = 50;

    /// <summary>
    /// Maximum transitions per step (combined text + button) in one flow.
    /// </summary>
    private const int MaxTransitionsPerStep = 20;

    /// <summary>
    /// Maximum button transitions per step (Instagram Quick Reply limit).
    /// </summary>
    private const int MaxButtonTransitionsPerStep = 13;

    /// <summary>
    /// Maximum length of a single expected text phrase.
    /// </summary>
    private const int MaxExpectedLength = 200;

    /// <summary>
    /// Maximum length of a resource URL.
    /// </summary>
    private const int MaxResourceUrlLength = 1000;

    /// <summary>
    /// Maximum length of the re-ask closing message.
    /// </summary>
    private const int MaxClosingLength = 1000;

    /// <summary>
    /// Maximum length of a re-ask attempt text.
    /// </summary>
    private const int MaxAttemptTextLength = 500;

    #endregion

    private const string CatchAllToken = "*";

    /// <summary>
    /// Serializer settings are used both to read and to write. Case-insensitive names accept any
    /// casing of property names. Nulls are omitted on write, so the QuickReplies field cleared by
    /// NormalizeUpcast never appears in saved JSON.
    /// </summary>
    private static readonly JsonSerializerOptions _serializerOptions = new()
    {
        PropertyNameCaseInsensitive = true,
        WriteIndented = false,
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
    };

    #region IFlowDefinitionParser implementation

    /// <inheritdoc />
    public FlowDefinition Parse(string json)
    {
        // Blank input, a document without steps and corrupt JSON all return null, so callers
        // handle a single "no flow" case.
        if (string.IsNullOrWhiteSpace(json))
            return null;

        try
        {
            var definition = JsonSerializer.Deserialize<FlowDefinition>(json, _serializerOptions);
            if (definition?.Steps is not { Count: > 0 })
                return null;

            // Drop malformed steps with no key and normalize each step's collections.
            definition.Steps = definition.Steps
                .Where(step => step != null && !string.IsNullOrWhiteSpace(step.Key))
                .ToList();

            // Every step may have been dropped for a blank key. Returning null here keeps the rule
            // that a parsed flow always has at least one step.
            if (definition.Steps.Count == 0)
                return null;

            // Must run after the key filter, so only surviving steps are upcast and get non-null
            // Transitions and Expected lists that the later code reads.
            NormalizeUpcast(definition);

            return definition;
        }
        catch (JsonException)
        {
            return null; // corrupt JSON behaves as "no flow"
        }
    }

    /// <inheritdoc />
    public string Serialize(FlowDefinition flow)
    {
        if (flow?.Steps is not { Count: > 0 })
            return null;

        // Mutates the caller's flow in place, so a saved flow is always written in the canonical
        // Transitions shape and never carries QuickReplies.
        NormalizeUpcast(flow);

        return JsonSerializer.Serialize(flow, _serializerOptions);
    }

    /// <inheritdoc />
    public bool HasFlow(string json)
    {
        var definition = Parse(json);
        return definition != null && definition.Steps.Count > 0;
    }

    /// <inheritdoc />
    public FlowValidationResult Validate(FlowDefinition flow)
    {
        // Zero disables the extra window check on re-ask minutes. The fixed 1 to 43200 range still
        // applies.
        return Validate(flow, maxReaskMinutes: 0);
    }

    /// <inheritdoc />
    public FlowValidationResult Validate(FlowDefinition flow, int maxReaskMinutes)
    {
        var result = new FlowValidationResult();

        if (flow?.Steps is not { Count: > 0 })
        {
            result.AddError(FlowValidationCode.NoSteps);
            return result;
        }

        // Adds an error but keeps going, so one call reports every problem in the flow.
        if (flow.Steps.Count > MaxSteps)
            result.AddError(FlowValidationCode.TooManySteps, detail: flow.Steps.Count.ToString(System.Globalization.CultureInfo.InvariantCulture));

        // Keys compare ordinally and case-sensitively, matching GetStep. "Start" and "start" are
        // two separate steps.
        var keys = new HashSet<string>(StringComparer.Ordinal);
        foreach (var step in flow.Steps)
        {
            if (string.IsNullOrWhiteSpace(step.Key))
            {
                result.AddError(FlowValidationCode.MissingStepKey);
                continue;
            }
            if (!keys.Add(step.Key))
                result.AddError(FlowValidationCode.DuplicateStepKey, stepKey: step.Key);
        }

        // Runs after the loop above has collected every key, so a transition can point to a step
        // that appears later in the list.
        foreach (var step in flow.Steps.Where(step => !string.IsNullOrWhiteSpace(step.Key)))
            ValidateStep(flow, step, keys, result, maxReaskMinutes);

        // A blank StartStepKey is allowed; the runtime then starts at the first step. Only a
        // non-blank key that names no step is reported.
        if (!string.IsNullOrWhiteSpace(flow.StartStepKey) && !keys.Contains(flow.StartStepKey))
            result.AddError(FlowValidationCode.StartStepMissing, detail: flow.StartStepKey);

        ValidateReachability(flow, result);

        return result;
    }

    /// <inheritdoc />
    public FlowStep GetStartStep(FlowDefinition flow)
    {
        if (flow?.Steps is not { Count: > 0 })
            return null;

        if (!string.IsNullOrWhiteSpace(flow.StartStepKey))
        {
            var start = GetStep(flow, flow.StartStepKey);
            if (start != null)
                return start;
        }

        // Falls back to the first step when StartStepKey is blank or unknown. ValidateReachability
        // resolves the start step the same way.
        return flow.Steps[0];
    }

    /// <inheritdoc />
    public FlowStep GetStep(FlowDefinition flow, string stepKey)
    {
        if (flow?.Steps == null || string.IsNullOrWhiteSpace(stepKey))
            return null;

        // When keys are duplicated, the first step in list order wins everywhere, including in the
        // reachability map.
        return flow.Steps.FirstOrDefault(step => string.Equals(step.Key, stepKey, StringComparison.Ordinal));
    }

    /// <inheritdoc />
    public FlowResolution Resolve(FlowDefinition flow, string currentStepKey, string incomingPayloadOrText)
    {
        var unmatched = new FlowResolution { Outcome = FlowOutcome.Unmatched };
        var currentStep = GetStep(flow, currentStepKey);
        if (currentStep?.Transitions is not { Count: > 0 })
            return unmatched;

        if (string.IsNullOrWhiteSpace(incomingPayloadOrText))
            return unmatched;

        var trimmed = incomingPayloadOrText.Trim();

        // Buttons are tried before free text, so an exact tap wins over a phrase that happens to
        // match. Within each pass, list order decides.
        var match =
            // 1 - Button tap: exact payload/label match on a button transition.
            currentStep.Transitions.FirstOrDefault(transition =>
                IsButton(transition)
                && !string.IsNullOrWhiteSpace(PayloadOf(transition))
                && string.Equals(PayloadOf(transition), trimmed, StringComparison.OrdinalIgnoreCase))
            ??
            // 2 - Word-boundary phrase match on the label and expected phrases.
            currentStep.Transitions.FirstOrDefault(transition =>
                !IsCatchAll(transition) && MatchesLoosely(transition, trimmed));

        // A match whose target step does not exist drops through to the catch-all rather than
        // stalling the conversation.
        if (match != null)
        {
            var next = GetStep(flow, match.NextStepKey);
            if (next != null)
                return new FlowResolution { Outcome = FlowOutcome.Advance, NextStep = next };
        }

        // 3 - Catch-all (*).
        var catchAll = currentStep.Transitions.FirstOrDefault(IsCatchAll);
        if (catchAll != null)
        {
            var next = GetStep(flow, catchAll.NextStepKey);
            if (next != null)
                return new FlowResolution { Outcome = FlowOutcome.CatchAll, NextStep = next };
        }

        return unmatched;
    }

    /// <inheritdoc />
    public bool IsRepeatOfArrivalAnswer(FlowDefinition flow, string currentStepKey, string incomingPayloadOrText)
    {
        // Reports true when the incoming text would have matched any non-catch-all transition
        // leading into the current step, wherever that transition comes from. It uses the same
        // button and phrase rules as Resolve.
        if (flow?.Steps is not { Count: > 0 } || string.IsNullOrWhiteSpace(currentStepKey) || string.IsNullOrWhiteSpace(incomingPayloadOrText))
            return false;

        var trimmed = incomingPayloadOrText.Trim();

        foreach (var step in flow.Steps)
        {
            foreach (var transition in step.Transitions ?? new List<FlowTransition>())
            {
                if (!string.Equals(transition.NextStepKey, currentStepKey, StringComparison.Ordinal))
                    continue;
                if (IsCatchAll(transition))
                    continue;

                if (IsButton(transition)
                    && !string.IsNullOrWhiteSpace(PayloadOf(transition))
                    && string.Equals(PayloadOf(transition), trimmed, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }

                if (MatchesLoosely(transition, trimmed))
                    return true;
            }
        }

        return false;
    }

    /// <inheritdoc />
    public bool IsPartialEchoOfArrivalAnswer(string arrivalAnswer, string incoming)
    {
        if (string.IsNullOrWhiteSpace(arrivalAnswer) || string.IsNullOrWhiteSpace(incoming))
            return false;

        var arrivalTokens = Tokenize(arrivalAnswer);
        var incomingTokens = Tokenize(incoming);
        // The echo must be strictly smaller. For example, "quiero comprar" against "quiero comprar
        // zapatos" means 2 words against 3, so it is an echo. Repeating all 3 words is not.
        if (incomingTokens.Count == 0 || incomingTokens.Count >= arrivalTokens.Count)
            return false;

        return incomingTokens.IsSubsetOf(arrivalTokens);
    }

    /// <inheritdoc />
    public string GetExpectedHint(FlowDefinition flow, string currentStepKey, int maxPhrases = 2)
    {
        var step = GetStep(flow, currentStepKey);
        if (step?.Transitions == null || maxPhrases < 1)
            return null;

        var phrases = new List<string>();
        foreach (var transition in step.Transitions)
        {
            if (IsButton(transition))
                continue;

            // The first usable phrase of each text transition becomes the hint. The "*" token is
            // skipped so the catch-all is never shown to a customer.
            var expected = (transition.Expected ?? new List<string>()).FirstOrDefault(value =>
                !string.IsNullOrWhiteSpace(value) && !string.Equals(value.Trim(), CatchAllToken, StringComparison.Ordinal));
            if (string.IsNullOrWhiteSpace(expected))
                continue;

            phrases.Add(expected.Trim());
            if (phrases.Count >= maxPhrases)
                break;
        }

        return phrases.Count > 0 ? string.Join(" / ", phrases) : null;
    }

    #endregion

    #region Internal upcast / validation helpers

    /// <summary>
    /// Upcasts stored semantics to the canonical model: <c>QuickReplies -> Transitions</c> (mode
    /// <c>button</c>/<c>text</c>), removes <c>QuickReplies</c>, and normalizes null collections
    /// (<c>Transitions</c>, <c>Expected</c>) to empty lists so JSON output stays canonical. Defaults
    /// the transition <c>Mode</c> to <c>text</c> when no semantic can be inferred. Idempotent.
    /// </summary>
    private static void NormalizeUpcast(FlowDefinition flow)
    {
        foreach (var step in flow.Steps)
        {
            // Upcast stored QuickReplies (pre-Transitions content) into canonical Transitions.
            step.Transitions ??= new List<FlowTransition>();
            // QuickReplies are converted only when no Transitions exist. If both are present,
            // Transitions win and the QuickReplies are dropped.
            if (step.Transitions.Count == 0 && step.QuickReplies is { Count: > 0 })
            {
                foreach (var quickReply in step.QuickReplies)
                {
                    if (quickReply == null)
                        continue;

                    // A quick reply that has phrases becomes a text transition, otherwise a
                    // button. This makes the function idempotent, since QuickReplies is cleared
                    // afterwards.
                    var hasExpected = quickReply.Expected != null && quickReply.Expected.Count > 0;
                    step.Transitions.Add(new FlowTransition
                    {
                        Mode = hasExpected ? "text" : "button",
                        Label = quickReply.Label,
                        Expected = quickReply.Expected ?? new List<string>(),
                        Payload = quickReply.Payload,
                        NextStepKey = quickReply.NextStepKey,
                        CatalogButtonId = null,
                    });
                }
            }

            step.QuickReplies = null;

            foreach (var transition in step.Transitions)
            {
                transition.Expected ??= new List<string>();
                if (string.IsNullOrWhiteSpace(transition.Mode))
                    transition.Mode = "text";
            }
        }
    }

    /// <summary>
    /// Appends all per-step errors/warnings for one normalized step.
    /// </summary>
    private static void ValidateStep(FlowDefinition flow, FlowStep step, HashSet<string> keys, FlowValidationResult result, int maxReaskMinutes)
    {
        var transitions = step.Transitions ?? new List<FlowTransition>();
        var usableTransitionCount = transitions.Count(IsUsableTransition);

        if (string.IsNullOrWhiteSpace(step.Text) && usableTransitionCount == 0 && string.IsNullOrWhiteSpace(step.ResourceUrl))
            result.AddError(FlowValidationCode.StepWithoutContent, step.Key);

        if (!string.IsNullOrWhiteSpace(step.ResourceUrl) && !IsValidHttpUrl(step.ResourceUrl))
            result.AddError(FlowValidationCode.InvalidResourceUrl, step.Key);

        // A step with no usable transitions is a dead end unless it is marked terminal or is the
        // lone step of a one-step flow.
        if (!step.IsTerminal && usableTransitionCount == 0 && !IsImplicitTerminal(flow, step))
            result.AddError(FlowValidationCode.NonTerminalWithoutTransition, step.Key);

        if (transitions.Count > MaxTransitionsPerStep)
            result.AddError(FlowValidationCode.TooManyTransitions, stepKey: step.Key);

        if (transitions.Count(IsButton) > MaxButtonTransitionsPerStep)
            result.AddError(FlowValidationCode.TooManyButtonTransitions, stepKey: step.Key);

        foreach (var transition in transitions)
        {
            var mode = transition.Mode ?? string.Empty;
            if (!string.Equals(mode, "text", StringComparison.OrdinalIgnoreCase)
                && !string.Equals(mode, "button", StringComparison.OrdinalIgnoreCase))
            {
                result.AddError(FlowValidationCode.TransitionInvalidMode, stepKey: step.Key);
            }

            if (!string.IsNullOrWhiteSpace(transition.NextStepKey) && !keys.Contains(transition.NextStepKey))
                result.AddError(FlowValidationCode.TransitionUnknownNextStep, stepKey: step.Key, detail: transition.NextStepKey);

            // A terminal step may keep leftover transitions without a target. On any other step, a
            // transition that has content but no target is an error.
            if (!step.IsTerminal && string.IsNullOrWhiteSpace(transition.NextStepKey) && HasTransitionContent(transition))
                result.AddError(FlowValidationCode.TransitionWithoutTarget, stepKey: step.Key);

            if (IsButton(transition))
            {
                if (string.IsNullOrWhiteSpace(transition.Label))
                    result.AddError(FlowValidationCode.ButtonTransitionWithoutLabel, stepKey: step.Key);
            }
            else
            {
                var expectedValues = (transition.Expected ?? new List<string>())
                    .Where(phrase => !string.IsNullOrWhiteSpace(phrase))
                    .ToList();

                if (expectedValues.Count == 0)
                    result.AddError(FlowValidationCode.TextTransitionWithoutExpected, stepKey: step.Key);

                // Length is measured after trimming, so surrounding spaces do not count toward the
                // 200-character limit.
                if (expectedValues.Any(phrase => phrase.Trim().Length > MaxExpectedLength))
                    result.AddError(FlowValidationCode.ExpectedTooLong, stepKey: step.Key);
            }
        }

        ValidateReask(step, result, maxReaskMinutes);
    }

    /// <summary>
    /// Appends re-ask errors for one normalized step (bounds, attempts, closing).
    /// </summary>
    private static void ValidateReask(FlowStep step, FlowValidationResult result, int maxReaskMinutes)
    {
        var reask = step.Reask;
        if (reask == null || !reask.Enabled)
            return;

        // 43200 minutes is 30 days. The window check runs only when the value is within range, so
        // one step never gets two after-minutes errors.
        if (reask.AfterMinutes < 1 || reask.AfterMinutes > 43200)
            result.AddError(FlowValidationCode.ReaskInvalidAfterMinutes, stepKey: step.Key);
        else if (maxReaskMinutes > 0 && reask.AfterMinutes > maxReaskMinutes)
            result.AddError(FlowValidationCode.ReaskAfterMinutesExceedsWindow, stepKey: step.Key, detail: maxReaskMinutes.ToString(System.Globalization.CultureInfo.InvariantCulture));

        if (reask.Retries < 1 || reask.Retries > 10)
            result.AddError(FlowValidationCode.ReaskInvalidRetries, stepKey: step.Key);

        var attempts = reask.Attempts ?? new List<FlowReaskAttempt>();
        // Each retry needs its own attempt text. For example, Retries = 3 requires exactly 3
        // attempts.
        if (attempts.Count != reask.Retries)
            result.AddError(FlowValidationCode.ReaskAttemptsCountMismatch, stepKey: step.Key);

        if (attempts.Any(attempt => string.IsNullOrWhiteSpace(attempt?.Text) || attempt.Text.Trim().Length > MaxAttemptTextLength))
            result.AddError(FlowValidationCode.ReaskAttemptWithoutText, stepKey: step.Key);

        if (!string.IsNullOrEmpty(reask.ClosingText) && reask.ClosingText.Length > MaxClosingLength)
            result.AddError(FlowValidationCode.ReaskClosingTooLong, stepKey: step.Key);
    }

    /// <summary>
    /// Appends reachability errors: every transition target exists (covered separately); steps or
    /// terminals that can never be reached, and flows with no reachable terminal step.
    /// </summary>
    private static void ValidateReachability(FlowDefinition flow, FlowValidationResult result)
    {
        // Grouping keeps the first step for each duplicated key, matching GetStep, so the graph
        // follows the same steps the runtime enters.
        var steps = flow.Steps
            .Where(step => !string.IsNullOrWhiteSpace(step.Key))
            .GroupBy(step => step.Key, StringComparer.Ordinal)
            .ToDictionary(group => group.Key, group => group.First(), StringComparer.Ordinal);

        var start = GetStartStepInternal(flow, steps);
        // Only happens when no step has a key. Missing keys have already been reported.
        if (start == null)
            return;

        // Forward search from the resolved start step.
        var forwardReached = new HashSet<string>(StringComparer.Ordinal);
        var queue = new Queue<FlowStep>();
        queue.Enqueue(start);
        forwardReached.Add(start.Key);

        while (queue.Count > 0)
        {
            var current = queue.Dequeue();
            foreach (var transition in current.Transitions ?? new List<FlowTransition>())
            {
                if (string.IsNullOrWhiteSpace(transition.NextStepKey) || !steps.TryGetValue(transition.NextStepKey, out var next))
                    continue;

                if (forwardReached.Add(next.Key))
                    queue.Enqueue(next);
            }
        }

        // Reverse search: steps that can reach at least one terminal step. Starting from the
        // terminal steps, a step joins once one of its targets has joined, until nothing changes,
        // so the result does not depend on step order or on cycles.
        var reachesTerminal = steps.Values.Where(step => IsTerminalStep(flow, step)).Select(step => step.Key).ToHashSet(StringComparer.Ordinal);
        for (var changed = true; changed;)
        {
            changed = false;
            foreach (var step in steps.Values.Where(step => !reachesTerminal.Contains(step.Key)))
            {
                if ((step.Transitions ?? new List<FlowTransition>()).Any(transition => transition.NextStepKey != null && reachesTerminal.Contains(transition.NextStepKey)))
                    changed |= reachesTerminal.Add(step.Key);
            }
        }

        var anyReachableTerminal = false;

        // Every reachable non-terminal step must be able to lead to a terminal step, or the
        // customer can get stuck in it or in a loop.
        foreach (var key in forwardReached)
        {
            if (!steps.TryGetValue(key, out var step))
                continue;

            if (IsTerminalStep(flow, step))
            {
                anyReachableTerminal = true;
                continue;
            }

            if (reachesTerminal.Contains(step.Key))
                anyReachableTerminal = true;
            else
                result.AddError(FlowValidationCode.UnreachableTerminal, stepKey: step.Key);
        }

        if (!anyReachableTerminal)
            result.AddError(FlowValidationCode.NoReachableTerminal);

        // Warnings-only: steps never reachable from the start step.
        foreach (var step in flow.Steps)
        {
            if (string.IsNullOrWhiteSpace(step.Key))
                continue;
            if (forwardReached.Contains(step.Key))
                continue;
            if (string.Equals(step.Key, start.Key, StringComparison.Ordinal))
                continue;

            // Unreachable steps are only warnings, so they do not block saving the flow.
            result.AddWarning(FlowValidationCode.OrphanStep, stepKey: step.Key);
        }
    }

    /// <summary>
    /// Resolves the step the runtime enters first (StartStepKey, else first in order).
    /// </summary>
    private static FlowStep GetStartStepInternal(FlowDefinition flow, IReadOnlyDictionary<string, FlowStep> byKey)
    {
        if (!string.IsNullOrWhiteSpace(flow.StartStepKey) && byKey.TryGetValue(flow.StartStepKey, out var start))
            return start;

        return flow.Steps.FirstOrDefault(step => !string.IsNullOrWhiteSpace(step.Key));
    }

    /// <summary>
    /// True when a lone step with content but no usable transitions acts as the catch-all
    /// terminal (backward-compatibility: older flows have a single text-only step, no transitions).
    /// </summary>
    private static bool IsImplicitTerminal(FlowDefinition flow, FlowStep step)
    {
        // Applies only when the flow has exactly one step. That step needs text or a resource and
        // no usable transition.
        return flow.Steps.Count == 1
               && (!string.IsNullOrWhiteSpace(step.Text) || !string.IsNullOrWhiteSpace(step.ResourceUrl))
               && (step.Transitions?.Count(IsUsableTransition) ?? 0) == 0;
    }

    /// <summary>
    /// True when the step explicitly terminates or is the implicit catch-all terminal.
    /// </summary>
    private static bool IsTerminalStep(FlowDefinition flow, FlowStep step)
    {
        return step.IsTerminal || IsImplicitTerminal(flow, step);
    }

    /// <summary>
    /// True when a transition carries any displayable/matchable content (used to flag transitions
    /// that have content but no target step).
    /// </summary>
    private static bool HasTransitionContent(FlowTransition transition)
    {
        if (transition == null)
            return false;

        return !string.IsNullOrWhiteSpace(transition.Label)
               || !string.IsNullOrWhiteSpace(transition.Payload)
               || (transition.Expected != null && transition.Expected.Any(phrase => !string.IsNullOrWhiteSpace(phrase)));
    }

    /// <summary>
    /// True when a transition is complete enough to treat the step as interactive (has a target).
    /// </summary>
    private static bool IsUsableTransition(FlowTransition transition)
    {
        return transition != null && !string.IsNullOrWhiteSpace(transition.NextStepKey);
    }

    private static bool IsButton(FlowTransition transition)
    {
        return string.Equals(transition?.Mode, "button", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// True when a transition is the <c>*</c> catch-all (any text/media, not button).
    /// </summary>
    private static bool IsCatchAll(FlowTransition transition)
    {
        return transition?.Expected != null && transition.Expected.Any(phrase => string.Equals(phrase?.Trim(), CatchAllToken, StringComparison.Ordinal));
    }

    /// <summary>
    /// The token a button transition matches against: payload first, then label (mirrors resolution).
    /// </summary>
    private static string PayloadOf(FlowTransition transition)
    {
        // When the payload is blank, the label stands in, so a button with only a label still
        // matches a typed copy of that label.
        return string.IsNullOrWhiteSpace(transition.Payload) ? transition.Label : transition.Payload;
    }

    /// <summary>
    /// True when the value is an absolute http/https URL within the allowed length.
    /// </summary>
    private static bool IsValidHttpUrl(string value)
    {
        if (string.IsNullOrWhiteSpace(value) || value.Length > MaxResourceUrlLength)
            return false;

        return Uri.TryCreate(value.Trim(), UriKind.Absolute, out var uri)
               && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
    }

    /// <summary>
    /// Non-catch-all word-boundary match of incoming text against label and expected (free-text path).
    /// Diacritic-insensitive (NFD base-letter fold), no-op for unaccented Spanish.
    /// </summary>
    private static bool MatchesLoosely(FlowTransition transition, string text)
    {
        var normalizedText = FlowTextNormalizer.Fold(text);
        // Text made only of whitespace folds to empty and never matches any phrase.
        if (normalizedText.Length == 0)
            return false;

        if (TokenMatch(normalizedText, transition.Label))
            return true;

        return transition.Expected != null
               && transition.Expected.Any(phrase => !string.Equals(phrase?.Trim(), CatchAllToken, StringComparison.Ordinal) && TokenMatch(normalizedText, phrase));
    }

    /// <summary>
    /// Token / word-boundary match of a candidate (already folded) inside folded incoming text;
    /// a single whole word does not match as part of a larger word ("Argentina" vs "argenti").
    /// Whole-message equality (the button path) always matches.
    /// </summary>
    private static bool TokenMatch(string normalizedText, string candidate)
    {
        var normalizedCandidate = FlowTextNormalizer.Fold(candidate);
        if (normalizedCandidate.Length == 0)
            return false;

        // Equality is checked first, so a whole-message match succeeds even if the candidate is
        // not surrounded by letter boundaries.
        if (string.Equals(normalizedText, normalizedCandidate, StringComparison.Ordinal))
            return true;

        var index = 0;
        while ((index = normalizedText.IndexOf(normalizedCandidate, index, StringComparison.Ordinal)) >= 0)
        {
            var boundaryBefore = index == 0 || !IsWordChar(normalizedText[index - 1]);
            var end = index + normalizedCandidate.Length;
            var boundaryAfter = end == normalizedText.Length || !IsWordChar(normalizedText[end]);
            if (boundaryBefore && boundaryAfter)
                return true;
            // Advancing by one finds overlapping occurrences. For example, in "nono no", the first
            // "no" fails the boundary test and a later one can still match.
            index++;
        }

        return false;
    }

    private static bool IsWordChar(char value)
    {
        return char.IsLetterOrDigit(value);
    }

    /// <summary>
    /// The set of distinct words (letters/digits) in text, used for the partial-echo subset rule.
    /// </summary>
    private static HashSet<string> Tokenize(string value)
    {
        var normalized = FlowTextNormalizer.Fold(value);
        var tokens = new HashSet<string>(StringComparer.Ordinal);
        if (normalized.Length == 0)
            return tokens;

        var start = -1;
        // The loop runs one position past the end so that a word at the very end of the text is
        // still added.
        for (var index = 0; index <= normalized.Length; index++)
        {
            var isWord = index < normalized.Length && IsWordChar(normalized[index]);
            if (isWord && start < 0)
            {
                start = index;
            }
            else if (!isWord && start >= 0)
            {
                tokens.Add(normalized.Substring(start, index - start));
                start = -1;
            }
        }

        return tokens;
    }

    #endregion
}
