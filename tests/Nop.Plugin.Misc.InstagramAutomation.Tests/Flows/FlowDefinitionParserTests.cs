using System.Text.Json;
using Nop.Plugin.Misc.InstagramAutomation.Services.Flows;
using Xunit;

namespace Nop.Plugin.Misc.InstagramAutomation.Tests.Flows;

public class FlowDefinitionParserTests
{
    private readonly FlowDefinitionParser _parser = new();

    // JSON is written with single quotes to keep the cases readable.
    private static string J(string singleQuoted) => singleQuoted?.Replace('\'', '"');

    private static FlowDefinition Raw(string singleQuoted) =>
        JsonSerializer.Deserialize<FlowDefinition>(J(singleQuoted), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

    private const string End = "{'key':'end','isTerminal':true,'text':'bye'}";

    private static string Text(string expected, string next) => $"{{'mode':'text','expected':['{expected}'],'nextStepKey':'{next}'}}";

    private static string Button(string label, string next) => $"{{'mode':'button','label':'{label}','nextStepKey':'{next}'}}";

    private static string StepA(string transitions, string extra = "") => $"{{'key':'a','text':'hi'{extra},'transitions':[{transitions}]}}";

    private static string Flow(params string[] steps) => $"{{'steps':[{string.Join(",", steps)}]}}";

    private static string Reask(int after, int retries, string attempts, string closing = "x") =>
        $",'reask':{{'enabled':true,'afterMinutes':{after},'retries':{retries},'closingText':'{closing}','attempts':[{attempts}]}}";

    private static string Many(int count, Func<int, string> item) => string.Join(",", Enumerable.Range(0, count).Select(item));

    [Theory]
    [InlineData(null)]
    [InlineData("  ")]
    [InlineData("{'steps':[{'key':'a'")]
    [InlineData("{}")]
    [InlineData("{'steps':[]}")]
    [InlineData("{'steps':[null,{'key':' ','text':'x'}]}")]
    public void Parse_ReturnsNull_WhenThereIsNoUsableStep(string json)
    {
        Assert.Null(_parser.Parse(J(json)));
    }

    [Fact]
    public void Parse_DropsKeylessSteps_AndUpcastsQuickRepliesIntoTransitions()
    {
        var flow = _parser.Parse(J("{'steps':[{'key':'','text':'x'},{'key':'a','quickReplies':["
            + "{'label':'Yes','payload':'Y','nextStepKey':'end'},{'label':'Info','expected':['info'],'nextStepKey':'end'}]}," + End + "]}"));

        Assert.Equal(new[] { "a", "end" }, flow.Steps.Select(step => step.Key));
        Assert.All(flow.Steps, step => Assert.Null(step.QuickReplies));
        Assert.Equal(new[] { "button", "text" }, flow.Steps[0].Transitions.Select(t => t.Mode));
        Assert.Equal(new[] { "Y", null }, flow.Steps[0].Transitions.Select(t => t.Payload));
        Assert.Empty(flow.Steps[1].Transitions);
    }

    [Fact]
    public void Serialize_NeverWritesQuickReplies()
    {
        var flow = new FlowDefinition
        {
            Steps =
            {
                new FlowStep { Key = "a", QuickReplies = new() { new FlowQuickReply { Label = "Go", NextStepKey = "b" } } },
                new FlowStep { Key = "b", Transitions = new() { new FlowTransition { Mode = "text", Expected = new() { "x" }, NextStepKey = "a" } },
                    QuickReplies = new() { new FlowQuickReply { Label = "Dropped", NextStepKey = "a" } } },
            }
        };

        var json = _parser.Serialize(flow);

        Assert.DoesNotContain("quickReplies", json, StringComparison.OrdinalIgnoreCase);
        Assert.DoesNotContain("Dropped", json);
        Assert.Equal("button", _parser.Parse(json).Steps[0].Transitions.Single().Mode);
    }

    private static readonly FlowDefinition ResolveFlow = new FlowDefinitionParser().Parse(J(Flow(
        "{'key':'ask','text':'?','transitions':["
            + Text("yes", "text_yes") + ",{'mode':'button','label':'Sí','payload':'YES','nextStepKey':'btn_yes'},"
            + Text("envío", "ship") + "," + Text("argentina", "ship") + "," + Text("ghost", "missing") + "," + Text("*", "other") + "]}",
        "{'key':'b','text':'?','transitions':[" + Text("ok", "ask") + "]}",
        "{'key':'text_yes','isTerminal':true,'text':'t'}", "{'key':'btn_yes','isTerminal':true,'text':'t'}",
        "{'key':'ship','isTerminal':true,'text':'t'}", "{'key':'other','isTerminal':true,'text':'t'}")));

    [Theory]
    [InlineData("ask", " yes ", FlowOutcome.Advance, "btn_yes")]          // button payload beats an earlier phrase
    [InlineData("ask", "¿Cuánto cuesta el ENVIO?", FlowOutcome.Advance, "ship")] // word-boundary, case and accent folding
    [InlineData("ask", "argentinas neoargentina", FlowOutcome.CatchAll, "other")] // no partial-word match on either side
    [InlineData("ask", "ghost", FlowOutcome.CatchAll, "other")]           // matched target missing falls to catch-all
    [InlineData("b", "nope", FlowOutcome.Unmatched, null)]
    [InlineData("ask", "  ", FlowOutcome.Unmatched, null)]
    public void Resolve_PicksTransition(string stepKey, string incoming, FlowOutcome outcome, string nextKey)
    {
        var resolution = _parser.Resolve(ResolveFlow, stepKey, incoming);

        Assert.Equal(outcome, resolution.Outcome);
        Assert.Equal(nextKey, resolution.NextStep?.Key);
    }

    [Theory]
    [InlineData("b", "b")]
    [InlineData(null, "a")]
    [InlineData("zzz", "a")]
    public void GetStartStep_FallsBackToFirstStep(string startKey, string expectedKey)
    {
        var flow = new FlowDefinition { StartStepKey = startKey, Steps = { new FlowStep { Key = "a" }, new FlowStep { Key = "b" } } };

        Assert.Equal(expectedKey, _parser.GetStartStep(flow).Key);
    }

    [Theory]
    [InlineData(2, "uno / dos")]
    [InlineData(5, "uno / dos / tres")]
    [InlineData(0, null)]
    public void GetExpectedHint_ListsTextPhrasesOnly(int maxPhrases, string expected)
    {
        var flow = _parser.Parse(J(Flow(StepA(
            "{'mode':'button','label':'Btn','expected':['btn'],'nextStepKey':'end'}," + Text("*", "end")
            + ",{'mode':'text','expected':[' ','  uno '],'nextStepKey':'end'}," + Text("dos", "end") + "," + Text("tres", "end")), End)));

        Assert.Equal(expected, _parser.GetExpectedHint(flow, "a", maxPhrases));
    }

    [Theory]
    [InlineData("quiero comprar zapatos", "Quiero COMPRÁR!", true)]
    [InlineData("quiero comprar zapatos", "zapatos comprar quiero", false)]
    [InlineData("quiero comprar zapatos", "quiero vender", false)]
    [InlineData("", "quiero", false)]
    public void IsPartialEchoOfArrivalAnswer_NeedsStrictSubsetOfWords(string arrival, string incoming, bool expected)
    {
        Assert.Equal(expected, _parser.IsPartialEchoOfArrivalAnswer(arrival, incoming));
    }

    public static IEnumerable<object[]> InvalidFlows() => new[]
    {
        new object[] { "{'steps':[]}", FlowValidationCode.NoSteps, 0 },
        new object[] { Flow(Many(51, i => $"{{'key':'s{i}','isTerminal':true,'text':'t'}}")), FlowValidationCode.TooManySteps, 0 },
        new object[] { Flow("{'key':'','isTerminal':true,'text':'t'}", End), FlowValidationCode.MissingStepKey, 0 },
        new object[] { Flow(End, End), FlowValidationCode.DuplicateStepKey, 0 },
        new object[] { "{'startStepKey':'nope','steps':[" + End + "]}", FlowValidationCode.StartStepMissing, 0 },
        new object[] { Flow("{'key':'end','isTerminal':true}"), FlowValidationCode.StepWithoutContent, 0 },
        new object[] { Flow("{'key':'end','isTerminal':true,'resourceUrl':'ftp://host/file'}"), FlowValidationCode.InvalidResourceUrl, 0 },
        new object[] { Flow("{'key':'a','text':'hi'}", End), FlowValidationCode.NonTerminalWithoutTransition, 0 },
        new object[] { Flow(StepA(Many(21, i => Text($"p{i}", "end"))), End), FlowValidationCode.TooManyTransitions, 0 },
        new object[] { Flow(StepA(Many(14, i => Button($"b{i}", "end"))), End), FlowValidationCode.TooManyButtonTransitions, 0 },
        new object[] { Flow(StepA("{'mode':'voice','expected':['x'],'nextStepKey':'end'}"), End), FlowValidationCode.TransitionInvalidMode, 0 },
        new object[] { Flow(StepA(Text("x", "end") + "," + Text("y", "ghost")), End), FlowValidationCode.TransitionUnknownNextStep, 0 },
        new object[] { Flow(StepA(Text("x", "end") + ",{'mode':'text','expected':['y']}"), End), FlowValidationCode.TransitionWithoutTarget, 0 },
        new object[] { Flow(StepA("{'mode':'button','payload':'P','nextStepKey':'end'}"), End), FlowValidationCode.ButtonTransitionWithoutLabel, 0 },
        new object[] { Flow(StepA("{'mode':'text','expected':[' '],'nextStepKey':'end'}"), End), FlowValidationCode.TextTransitionWithoutExpected, 0 },
        new object[] { Flow(StepA(Text(new string('x', 201), "end")), End), FlowValidationCode.ExpectedTooLong, 0 },
        new object[] { Flow(StepA(Text("x", "end"), Reask(0, 1, "{'text':'?'}")), End), FlowValidationCode.ReaskInvalidAfterMinutes, 0 },
        new object[] { Flow(StepA(Text("x", "end"), Reask(120, 1, "{'text':'?'}")), End), FlowValidationCode.ReaskAfterMinutesExceedsWindow, 60 },
        new object[] { Flow(StepA(Text("x", "end"), Reask(60, 0, "")), End), FlowValidationCode.ReaskInvalidRetries, 0 },
        new object[] { Flow(StepA(Text("x", "end"), Reask(60, 2, "{'text':'?'}")), End), FlowValidationCode.ReaskAttemptsCountMismatch, 0 },
        new object[] { Flow(StepA(Text("x", "end"), Reask(60, 1, "{'text':' '}")), End), FlowValidationCode.ReaskAttemptWithoutText, 0 },
        new object[] { Flow(StepA(Text("x", "end"), Reask(60, 1, "{'text':'?'}", new string('c', 1001))), End), FlowValidationCode.ReaskClosingTooLong, 0 },
        new object[] { Flow(StepA(Text("x", "end") + "," + Text("loop", "b")), "{'key':'b','text':'b','transitions':[" + Text("y", "b") + "]}", End),
            FlowValidationCode.UnreachableTerminal, 0 },
        new object[] { Flow(StepA(Text("x", "a")), End), FlowValidationCode.NoReachableTerminal, 0 },
    };

    [Theory]
    [MemberData(nameof(InvalidFlows))]
    public void Validate_ReportsError(string json, FlowValidationCode code, int maxReaskMinutes)
    {
        var result = _parser.Validate(Raw(json), maxReaskMinutes);

        Assert.Contains(result.Errors, error => error.Code == code && error.IsError);
    }

    [Fact]
    public void Validate_ReportsOrphanStepAsWarningOnly()
    {
        var result = _parser.Validate(Raw(Flow(End, "{'key':'lost','isTerminal':true,'text':'t'}")));

        Assert.False(result.HasErrors);
        var warning = Assert.Single(result.Errors);
        Assert.Equal((FlowValidationCode.OrphanStep, "lost", false), (warning.Code, warning.StepKey, warning.IsError));
    }

    [Theory]
    [InlineData("{'key':'only','text':'Thanks, we will write back'}")] // lone text step is an implicit terminal
    [InlineData("{'key':'a','text':'Menu','resourceUrl':'https://shop.example/menu.png','transitions':["
        + "{'mode':'button','label':'Buy','payload':'BUY','nextStepKey':'end'},{'mode':'text','expected':['precio'],'nextStepKey':'end'},"
        + "{'mode':'text','expected':['*'],'nextStepKey':'end'}],'reask':{'enabled':true,'afterMinutes':60,'retries':1,'attempts':[{'text':'?'}]}},"
        + "{'key':'end','isTerminal':true,'text':'bye'}")]
    [InlineData("{'key':'menu','text':'Menu','transitions':[{'mode':'text','expected':['info'],'nextStepKey':'info'},{'mode':'text','expected':['bye'],'nextStepKey':'end'}]},"
        + "{'key':'info','text':'Info','transitions':[{'mode':'text','expected':['back'],'nextStepKey':'menu'}]},"
        + "{'key':'end','isTerminal':true,'text':'bye'}")] // a loop back to the menu, listed before the terminal step
    public void Validate_AcceptsValidFlow(string steps)
    {
        var flow = _parser.Parse(J(Flow(steps)));

        Assert.Empty(_parser.Validate(flow, maxReaskMinutes: 1440).Errors);
    }
}
