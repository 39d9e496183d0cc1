/*
 * Opens each admin screen family through a Screen and performs its main posts as a user would,
 * then checks both the answers and the database rows. The helpers wrap Screen.Services for
 * repository reads, inserts and settings loads. SubmitAsync returns the URL the browser ended on
 * and the page HTML, while PostJsonAsync and PostFormAsync take the page to post from and the
 * action to post to. Every test creates and disposes its own Screen, so rows and trial limits
 * never carry over.
 */
using System.Net;
using Microsoft.Extensions.DependencyInjection;
using Nop.Data;
using Nop.Plugin.Misc.InstagramAutomation.Domain;
using Nop.Services.Configuration;
using Xunit;

namespace Nop.Plugin.Misc.InstagramAutomation.Tests.Screens;

/// <summary>
/// Each admin screen family opened through the host and its main post performed, as a user would.
/// </summary>
public class ScreenTests
{
    /// <summary>
    /// The smallest guided flow: one terminal step "s1". It is saved and read back verbatim, so the
    /// keyword and template checks compare it as a string.
    /// </summary>
    private const string Flow = "{\"startStepKey\":\"s1\",\"steps\":[{\"key\":\"s1\",\"text\":\"Here is the price list\",\"isTerminal\":true}]}";

    /// <summary>
    /// Pairs alternating names and values: Fields("a", "1", "b", "2") gives {a: "1", b: "2"} and
    /// Fields() gives an empty form. An odd count leaves a one-item chunk and pair[1] throws; a
    /// repeated name makes ToDictionary throw.
    /// </summary>
    private static Dictionary<string, string> Fields(params string[] pairs) => pairs.Chunk(2).ToDictionary(pair => pair[0], pair => pair[1]);

    /// <summary>
    /// Decodes the HTML first, so localized text with characters the view encodes still matches.
    /// </summary>
    private static void Shows(string html, string text) => Assert.Contains(text, WebUtility.HtmlDecode(html));

    /// <summary>
    /// Rows come back in Id order, which is insertion order in these tests.
    /// </summary>
    private static Task<List<T>> Rows<T>(Screen screen) where T : Nop.Core.BaseEntity =>
        screen.Services(services => services.GetRequiredService<IRepository<T>>().Table.OrderBy(row => row.Id).ToListAsync());

    private static Task<InstagramAutomationSettings> SettingsAsync(Screen screen) =>
        screen.Services(services => services.GetRequiredService<ISettingService>().LoadSettingAsync<InstagramAutomationSettings>());

    /// <summary>
    /// Returns the same object it was given, so callers read its Id after the insert.
    /// </summary>
    private static Task<T> InsertAsync<T>(Screen screen, T row) where T : Nop.Core.BaseEntity => screen.Services(async services =>
    {
        await services.GetRequiredService<IRepository<T>>().InsertAsync(row);
        return row;
    });

    /// <summary>
    /// External id "1789" is also the entry id in the event test's raw JSON.
    /// </summary>
    private static Task<SocialAccount> AddAccountAsync(Screen screen) =>
        InsertAsync(screen, new SocialAccount { PlatformId = 1, ExternalId = "1789", Username = "shop", Active = true, CreatedOnUtc = DateTime.UtcNow });

    [Fact]
    public async Task Configure_KeepsASavedChange_RefusesAMalformedLicenceKey_AndResets()
    {
        using var screen = new Screen();
        const string url = "/Admin/InstagramConfiguration/Configure";

        // Changes two fields of the main form; the page keeps 33 and the stored settings hold both
        // values.
        var (_, saved) = await screen.SubmitAsync(url, Fields("MaxDmPerHourPerAccount", "33", "TelegramChatId", "-100"));
        Assert.Contains("value=\"33\"", saved);
        Assert.Equal((33, "-100"), ((await SettingsAsync(screen)).MaxDmPerHourPerAccount, (await SettingsAsync(screen)).TelegramChatId));

        // formIndex picks the form on the page: 1 is the licence form and 2 the reset form. A
        // malformed key is refused and the status stays Trial.
        var (_, licence) = await screen.SubmitAsync(url, Fields("LicenseKey", "LSIG1.not-a-key"), formIndex: 1);
        Shows(licence, await screen.Text("License.Saved.Invalid"));
        Shows(licence, await screen.Text("License.Status.Trial"));

        var (_, reset) = await screen.SubmitAsync(url, Fields(), formIndex: 2);
        Shows(reset, await screen.Text("ResetConfiguration.Success"));
        // Reset brings MaxDmPerHourPerAccount back to the default of a new
        // InstagramAutomationSettings.
        Assert.Equal(new InstagramAutomationSettings().MaxDmPerHourPerAccount, (await SettingsAsync(screen)).MaxDmPerHourPerAccount);
    }

    [Fact]
    public async Task Monitor_ShowsTheFiguresOfTheStore()
    {
        using var screen = new Screen();
        var account = await AddAccountAsync(screen);
        // The monitor shows the store serving the request.
        var storeId = await screen.Services(async services => (await services.GetRequiredService<Nop.Core.IStoreContext>().GetCurrentStoreAsync()).Id);
        // One pending reply for the current store, so the pending-approval row must show 1.
        await InsertAsync(screen, new InstagramPendingReply
            { StoreId = storeId, SocialAccountId = account.Id, FromUser = "alice", StatusId = (int)PendingReplyStatus.Pending, CreatedOnUtc = DateTime.UtcNow });

        var html = WebUtility.HtmlDecode(await screen.OpenAsync("/Admin/InstagramDashboard/Index"));

        Assert.Contains($"<h1>{await screen.Text("Dashboard.Title")}</h1>", html);
        Assert.Contains($"{await screen.Text("Dashboard.PendingApproval")}</a></td><td>1</td>", html);
        Assert.Contains($"{await screen.Text("Dashboard.ActiveAccounts")}</a></td><td>", html);
    }

    [Fact]
    public async Task Accounts_AreCreatedOnceInTrial_EditedMadeDefaultAndDeleted()
    {
        using var screen = new Screen();

        // A successful create redirects to the list, and that list URL is reused for the JSON
        // posts below.
        var (url, created) = await screen.SubmitAsync("/Admin/InstagramAccount/Create", Fields("ExternalId", "1789", "Username", "shop"));
        Assert.Equal("/Admin/InstagramAccount/List", url);
        Shows(created, await screen.Text("Account.Created"));
        var (_, refused) = await screen.SubmitAsync("/Admin/InstagramAccount/Create", Fields("ExternalId", "999"));
        // The trial allows one account: a second create is refused with the limit text, its
        // placeholder filled with 1.
        Shows(refused, string.Format(await screen.Text("License.Trial.AccountLimit"), 1));
        var account = Assert.Single(await Rows<SocialAccount>(screen));

        // "save-continue" names the submit button, which saves and stays on the edit page.
        await screen.SubmitAsync($"/Admin/InstagramAccount/Edit/{account.Id}", Fields("Label", "Main shop"), "save-continue");
        var list = await screen.PostJsonAsync(url, url, Fields("SearchUsername", "shop"));
        Assert.Equal(1, list.Get("RecordsTotal").GetInt32());
        Assert.Equal("Main shop", list.Get("Data")[0].Get("Label").GetString());

        // SetDefault answers success and marks the only account as the default for its platform.
        Assert.True((await screen.PostJsonAsync(url, "/Admin/InstagramAccount/SetDefault", Fields("id", $"{account.Id}"))).Get("success").GetBoolean());
        Assert.True(Assert.Single(await Rows<SocialAccount>(screen)).IsDefaultForPlatform);

        Shows(await screen.PostFormAsync(url, "/Admin/InstagramAccount/Delete", Fields("id", $"{account.Id}")), await screen.Text("Account.Deleted"));
        Assert.Empty(await Rows<SocialAccount>(screen));
    }

    [Fact]
    public async Task Token_IsStoredEncrypted_FromTheFormAndFromTheAjaxButton_AndGoesWithItsAccount()
    {
        using var screen = new Screen();
        var account = await AddAccountAsync(screen);
        var url = $"/Admin/InstagramToken/Index?accountId={account.Id}";
        // Reads the token back through the token service, which decrypts it.
        Task<string> StoredToken() => screen.Services(services => services.GetRequiredService<Services.IInstagramTokenService>().GetDecryptedAccessTokenAsync(account.Id));

        var (_, saved) = await screen.SubmitAsync(url, Fields("NewToken", "EAAB-first"));
        Shows(saved, await screen.Text("Token.Saved"));
        Assert.Equal("EAAB-first", await StoredToken());
        // The stored column differs from the plain token.
        Assert.NotEqual("EAAB-first", Assert.Single(await Rows<SocialToken>(screen)).AccessTokenEncrypted);

        var ajax = await screen.PostJsonAsync(url, "/Admin/InstagramToken/SaveAjax", Fields("AccountId", $"{account.Id}", "NewToken", "EAAB-second"));
        Assert.True(ajax.Get("success").GetBoolean());
        Assert.Equal("EAAB-second", await StoredToken());

        // Deleting the account removes its tokens too, as its confirmation says.
        Shows(await screen.PostFormAsync("/Admin/InstagramAccount/List", "/Admin/InstagramAccount/Delete", Fields("id", $"{account.Id}")), await screen.Text("Account.Deleted"));
        Assert.Empty(await Rows<SocialToken>(screen));
    }

    [Fact]
    public async Task Keywords_OneWithAFlowIsCreated_TheTrialRefusesASecond_TestedEditedAndDeleted_ThenAnExampleInTheAdminsLanguage()
    {
        using var screen = new Screen();

        // ResponseModeId 3 is the mode the recipe gallery uses for guided conversations, sent here
        // with the flow in DmFlowJson.
        var (url, created) = await screen.SubmitAsync("/Admin/InstagramKeyword/Create",
            Fields("Keyword", "price", "PublicReplyVariants", "Check your DMs", "ResponseModeId", "3", "DmFlowJson", Flow), "save-continue");
        Shows(created, await screen.Text("Keyword.Created"));
        var keyword = Assert.Single(await Rows<InstagramKeyword>(screen));
        // Save-and-continue lands on the new keyword's edit page, and the keyword and flow are
        // stored as posted.
        Assert.Equal(($"/Admin/InstagramKeyword/Edit/{keyword.Id}", "price", Flow), (url, keyword.Keyword, keyword.DmFlowJson));

        var limit = string.Format(await screen.Text("License.Trial.KeywordLimit"), 1);
        // With one keyword, the trial limit shows on the create page and on Duplicate, and no
        // second row appears.
        Shows(await screen.OpenAsync("/Admin/InstagramKeyword/Create"), limit);
        Shows(await screen.PostFormAsync(url, "/Admin/InstagramKeyword/Duplicate", Fields("id", $"{keyword.Id}")), limit);
        Assert.Single(await Rows<InstagramKeyword>(screen));

        // Sample text in a different case still matches "price" with these settings.
        var test = await screen.PostJsonAsync(url, "/Admin/InstagramKeyword/TestTrigger",
            Fields("keyword", "price", "matchModeId", "2", "normalizeAccents", "true", "sampleText", "What is the PRICE?"));
        Assert.True(test.Get("matched").GetBoolean());

        // Posting the edit form with only DisplayOrder changed keeps the other fields and stores
        // 7.
        await screen.SubmitAsync(url, Fields("DisplayOrder", "7"));
        Assert.Equal(7, Assert.Single(await Rows<InstagramKeyword>(screen)).DisplayOrder);
        // A stored flow whose root is not an object still opens and lists.
        await screen.Services(async services =>
        {
            var repository = services.GetRequiredService<IRepository<InstagramKeyword>>();
            var stored = repository.Table.Single();
            // "[]" is valid JSON but not an object, which the edit page and the list must still
            // handle.
            stored.DmFlowJson = "[]";
            await repository.UpdateAsync(stored);
            return stored;
        });
        await screen.OpenAsync(url);
        var list = await screen.PostJsonAsync("/Admin/InstagramKeyword/List", "/Admin/InstagramKeyword/List");
        Assert.Equal("price", list.Get("Data")[0].Get("Keyword").GetString());

        Shows(await screen.PostFormAsync(url, "/Admin/InstagramKeyword/Delete", Fields("id", $"{keyword.Id}")), await screen.Text("Keyword.Deleted"));
        Assert.Empty(await Rows<InstagramKeyword>(screen));

        // The English admin's example gets the English lead-magnet flow, like its public replies.
        var account = await AddAccountAsync(screen);
        // An empty postId still creates the example keyword, with the English lead-magnet flow.
        await screen.PostFormAsync("/Admin/InstagramKeyword/List", "/Admin/InstagramKeyword/CreateExample", Fields("socialAccountId", $"{account.Id}", "postId", ""));
        var leadMagnet = (await Rows<InstagramFlowTemplate>(screen)).Single(template => template.Name == InstagramAutomationDefaults.ExampleLeadMagnetTemplateNameEn);
        Assert.Equal(leadMagnet.FlowJson, Assert.Single(await Rows<InstagramKeyword>(screen)).DmFlowJson);
    }

    [Fact]
    public async Task FlowTemplates_ListTheExamples_AreCreatedEditedToggledAppliedToAKeywordAndDeleted()
    {
        using var screen = new Screen();
        const string list = "/Admin/InstagramFlowTemplate/List";
        // The 18 templates seeded at install appear in the list.
        Assert.Equal(18, (await screen.PostJsonAsync(list, list)).Get("RecordsTotal").GetInt32());

        var (url, _) = await screen.SubmitAsync("/Admin/InstagramFlowTemplate/Create", Fields("Name", "Price list", "FlowJson", Flow), "save-continue");
        var id = (await Rows<InstagramFlowTemplate>(screen)).Single(template => template.Name == "Price list").Id;
        Assert.Equal($"/Admin/InstagramFlowTemplate/Edit/{id}", url);
        await screen.SubmitAsync(url, Fields("Description", "edited"));
        // The new template starts active, so one toggle turns it off.
        Assert.False((await screen.PostJsonAsync(list, "/Admin/InstagramFlowTemplate/ToggleActive", Fields("id", $"{id}"))).Get("active").GetBoolean());
        var template = (await Rows<InstagramFlowTemplate>(screen)).Single(template => template.Id == id);
        // A template created with a flow is stored in guided-flow mode.
        Assert.Equal(("edited", false, (int)ResponseMode.GuidedFlow), (template.Description, template.Active, template.ResponseModeId));

        // The keyword editor applies the template: it asks its flow, and saves the keyword with it.
        var applied = await screen.PostJsonAsync("/Admin/InstagramKeyword/Create", "/Admin/InstagramFlowTemplate/GetFlowJson", Fields("id", $"{id}", "responseModeId", "3"));
        await screen.SubmitAsync("/Admin/InstagramKeyword/Create",
            Fields("Keyword", "price", "PublicReplyVariants", "See DMs", "ResponseModeId", "3", "DmFlowJson", applied.Get("flowJson").GetString()));
        Assert.Equal(Flow, Assert.Single(await Rows<InstagramKeyword>(screen)).DmFlowJson);

        // The recipe gallery offers the multi-step examples as guided conversations, and the single DMs with a public reply.
        async Task<string[]> RecipesAsync(string mode) => (await screen.PostJsonAsync("/Admin/InstagramKeyword/Create", "/Admin/InstagramKeyword/Recipes",
            Fields("responseModeId", mode))).Get("recipes").EnumerateArray().Select(recipe => recipe.Get("name").GetString()).ToArray();
        string[] single = [InstagramAutomationDefaults.ExampleCloseSaleTemplateNameEn, InstagramAutomationDefaults.ExampleUrgencyPromoTemplateNameEn];
        // Mode "3" lists every seeded English template except the two single-DM ones; both sides
        // are sorted, so order doesn't matter.
        Assert.Equal(InstagramAutomationDefaults.SeededTemplateNamesEnglish.Except(single).Order(), (await RecipesAsync("3")).Order());
        // Only the result is sorted here, so the single array must already be in sorted order.
        Assert.Equal(single, (await RecipesAsync("2")).Order());
        var leadMagnet = (await Rows<InstagramFlowTemplate>(screen)).Single(template => template.Name == InstagramAutomationDefaults.ExampleLeadMagnetTemplateNameEn);
        applied = await screen.PostJsonAsync("/Admin/InstagramKeyword/Create", "/Admin/InstagramFlowTemplate/GetFlowJson", Fields("id", $"{leadMagnet.Id}", "responseModeId", "3"));
        // The lead-magnet flow contains the LEAD_YES payload.
        Assert.Contains("LEAD_YES", applied.Get("flowJson").GetString());

        await screen.PostFormAsync(list, "/Admin/InstagramFlowTemplate/Delete", Fields("id", $"{id}"));
        // 18 rows remain: the created template is gone and the seeded ones stay.
        Assert.Equal(18, (await Rows<InstagramFlowTemplate>(screen)).Count);
    }

    [Fact]
    public async Task Library_ButtonsAndPhrases_AreCreatedEditedToggledPickedFromTheKeywordEditorAndDeleted()
    {
        using var screen = new Screen();
        const string index = "/Admin/InstagramLibrary/Index", editor = "/Admin/InstagramKeyword/Create";

        // Synonyms are given one per line; save-and-continue returns the edit URL used for the
        // payload change.
        var (buttonUrl, _) = await screen.SubmitAsync("/Admin/InstagramLibrary/ButtonCreate", Fields("Label", "Yes", "Synonyms", "si\nyep"), "save-continue");
        await screen.SubmitAsync(buttonUrl, Fields("Payload", "YES"));
        await screen.SubmitAsync("/Admin/InstagramLibrary/PhraseCreate", Fields("Text", "Still there?"));
        var phrase = Assert.Single(await Rows<InstagramFlowReaskPhrase>(screen));
        await screen.SubmitAsync($"/Admin/InstagramLibrary/PhraseEdit/{phrase.Id}", Fields("Text", "Are you still there?"));
        var button = Assert.Single(await Rows<InstagramFlowButton>(screen));
        Assert.Equal(("Yes", "YES", "Are you still there?"), (button.Label, button.Payload, Assert.Single(await Rows<InstagramFlowReaskPhrase>(screen)).Text));
        // With a payload set, the list's EffectivePayload is "YES".
        Assert.Equal("YES", (await screen.PostJsonAsync(index, "/Admin/InstagramLibrary/ButtonList")).Get("Data")[0].Get("EffectivePayload").GetString());
        Assert.Equal(1, (await screen.PostJsonAsync(index, "/Admin/InstagramLibrary/PhraseList")).Get("RecordsTotal").GetInt32());

        var picked = await screen.PostJsonAsync(editor, "/Admin/InstagramLibrary/ButtonByIdForPicker", Fields("id", $"{button.Id}"));
        Assert.Equal(("Yes", "YES"), (picked.Get("label").GetString(), picked.Get("payload").GetString()));
        // The inline phrase joins the edited one, so the picker lists two.
        Assert.True((await screen.PostJsonAsync(editor, "/Admin/InstagramLibrary/CreatePhraseInline", Fields("Text", "Any news?", "Active", "true"))).Get("success").GetBoolean());
        Assert.Equal(2, (await screen.PostJsonAsync(editor, "/Admin/InstagramLibrary/PhrasesForPicker")).Get("phrases").GetArrayLength());

        Assert.False((await screen.PostJsonAsync(index, "/Admin/InstagramLibrary/ButtonToggleActive", Fields("id", $"{button.Id}"))).Get("active").GetBoolean());
        // Toggling the phrase off as well; the phrase deleted next is this one.
        Assert.False((await screen.PostJsonAsync(index, "/Admin/InstagramLibrary/PhraseToggleActive", Fields("id", $"{phrase.Id}"))).Get("active").GetBoolean());
        Assert.False(Assert.Single(await Rows<InstagramFlowButton>(screen)).Active);

        await screen.PostFormAsync(index, "/Admin/InstagramLibrary/ButtonDelete", Fields("id", $"{button.Id}"));
        await screen.PostFormAsync(index, "/Admin/InstagramLibrary/PhraseDelete", Fields("id", $"{phrase.Id}"));
        Assert.Empty(await Rows<InstagramFlowButton>(screen));
        // Only the inline "Any news?" phrase is left.
        Assert.Equal("Any news?", Assert.Single(await Rows<InstagramFlowReaskPhrase>(screen)).Text);
    }

    [Fact]
    public async Task ApprovalQueue_ListsShowsDetailsApprovesRejectsRetriesAndDeletes()
    {
        using var screen = new Screen();
        var account = await AddAccountAsync(screen);
        var replies = new List<InstagramPendingReply>();
        // Five replies: alice, bob and dave pending; carol and erin failed.
        foreach (var (user, status) in new[] { ("alice", PendingReplyStatus.Pending), ("bob", PendingReplyStatus.Pending), ("carol", PendingReplyStatus.Failed), ("dave", PendingReplyStatus.Pending), ("erin", PendingReplyStatus.Failed) })
        {
            replies.Add(await InsertAsync(screen, new InstagramPendingReply
                { SocialAccountId = account.Id, StoreId = 1, FromUser = user, PublicReplyText = "Thanks " + user, StatusId = (int)status, CreatedOnUtc = DateTime.UtcNow }));
        }

        // Stored under the store that processed them, while a single-store shop's scope is 0 (every store).
        const string list = "/Admin/InstagramApprovalQueue/List";
        // Status filter 1 counts three rows, matching the three pending replies.
        Assert.Equal(3, (await screen.PostJsonAsync(list, list, Fields("SearchStatusId", "1"))).Get("RecordsTotal").GetInt32());
        Shows(await screen.OpenAsync($"/Admin/InstagramApprovalQueue/Details/{replies[0].Id}"), "Thanks alice");

        // Each action acts on its own reply: approve alice, reject bob, retry carol, delete dave.
        foreach (var (action, reply) in new[] { ("Approve", replies[0]), ("Reject", replies[1]), ("Retry", replies[2]), ("Delete", replies[3]) })
            Assert.True((await screen.PostJsonAsync(list, $"/Admin/InstagramApprovalQueue/{action}", Fields("id", $"{reply.Id}"))).Get("success").GetBoolean());
        // Approving an already approved reply returns the AlreadyResolved error.
        Assert.Equal(await screen.Text("PendingReply.AlreadyResolved"),
            (await screen.PostJsonAsync(list, "/Admin/InstagramApprovalQueue/Approve", Fields("id", $"{replies[0].Id}"))).Get("error").GetString());
        // DeleteFailed removes erin, still Failed, while carol is now Retrying and stays.
        Assert.True((await screen.PostJsonAsync(list, "/Admin/InstagramApprovalQueue/DeleteFailed")).Get("success").GetBoolean());
        Assert.True((await screen.PostJsonAsync(list, "/Admin/InstagramApprovalQueue/CloseStuckTrialConversations")).Get("success").GetBoolean());

        // The rows left, in Id order, with their final statuses.
        Assert.Equal(new[] { ("alice", PendingReplyStatus.Approved), ("bob", PendingReplyStatus.Rejected), ("carol", PendingReplyStatus.Retrying) },
            (await Rows<InstagramPendingReply>(screen)).Select(reply => (reply.FromUser, reply.Status)));
    }

    [Fact]
    public async Task Events_AreListed_AndTheirDetailsShowTheRawJson()
    {
        using var screen = new Screen();
        var received = await InsertAsync(screen, new InstagramEvent { EventId = "ev-1", Type = "comments", RawJson = "{\"object\":\"instagram\",\"entry\":[{\"id\":\"1789\"}]}",
            PlatformId = 1, StatusId = (int)InstagramEventStatus.Received, ReceivedOnUtc = DateTime.UtcNow });

        const string list = "/Admin/InstagramEvent/List";
        // Status filter 0 lists the received event.
        var rows = await screen.PostJsonAsync(list, list, Fields("SearchStatusId", "0"));
        Assert.Equal(("ev-1", 1), (rows.Get("Data")[0].Get("EventId").GetString(), rows.Get("RecordsTotal").GetInt32()));
        // The details page shows the raw JSON as stored.
        Shows(await screen.OpenAsync($"/Admin/InstagramEvent/Details/{received.Id}"), received.RawJson);
    }

    /// <summary>
    /// Each row gives a form URL, the required field left empty and the resource key of its
    /// message; accountId=1 is the account AddAccountAsync inserts into the empty table.
    /// </summary>
    [Theory]
    [InlineData("/Admin/InstagramConfiguration/Configure", "GraphApiVersion", "Fields.GraphApiVersion.Required")]
    [InlineData("/Admin/InstagramAccount/Create", "ExternalId", "Account.Fields.ExternalId.Required")]
    [InlineData("/Admin/InstagramToken/Index?accountId=1", "NewToken", "Token.Fields.NewToken.Required")]
    [InlineData("/Admin/InstagramKeyword/Create", "Keyword", "Keyword.Fields.Keyword.Required")]
    [InlineData("/Admin/InstagramFlowTemplate/Create", "Name", "FlowTemplate.Fields.Name.Required")]
    [InlineData("/Admin/InstagramLibrary/ButtonCreate", "Label", "Library.Button.Fields.Label.Required")]
    [InlineData("/Admin/InstagramLibrary/PhraseCreate", "Text", "Library.Phrase.Fields.Text.Required")]
    public async Task AnEmptyRequiredField_BringsTheFormBackWithItsMessage(string url, string field, string messageKey)
    {
        using var screen = new Screen();
        await AddAccountAsync(screen);

        var (_, html) = await screen.SubmitAsync(url, Fields(field, ""));

        Shows(html, await screen.Text(messageKey));
        // The form comes back with the emptied field still on it.
        Assert.Contains($"name=\"{field}\"", html);
    }
}
