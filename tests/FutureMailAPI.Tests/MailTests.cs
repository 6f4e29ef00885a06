/*
 * Covers creating, listing, reading, updating, deleting and revoking sent mail, plus the
 * capsule-draft and received-mail flows. The static helpers Mail, ResultData, CreateAsync and
 * DraftAsync are internal so the other test classes can import them with using static. Mail gives
 * a valid request body by default, and each test changes only the field it is probing. Mail state
 * is read through the API. Capsule rows are read straight from the factory's database through
 * CapsuleOf and Db, because those fields are not returned by the mail routes.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

namespace FutureMailAPI.Tests;

public class MailTests : IClassFixture<ApiFactory>
{
    private readonly ApiFactory _app;

    public MailTests(ApiFactory app) => _app = app;

    /// <summary>
    /// The default delivery time lies in the future, so a mail built with no arguments passes
    /// validation. Passing deliveryTime or recipientType alone switches on one failure or case.
    /// </summary>
    internal static object Mail(string title = "Hello future", int recipientType = 0, string? recipientEmail = null, string deliveryTime = "2030-01-01T00:00:00Z") =>
        new { title, content = "开心的一天", recipientType, recipientEmail, deliveryTime, triggerType = 0, isEncrypted = false, theme = "blue" };

    /// <summary>
    /// Responses are wrapped in an envelope, and this unwraps the "data" property from the JSON
    /// parsed by ApiFactory.Json.
    /// </summary>
    internal static async Task<JsonElement> ResultData(HttpResponseMessage response) =>
        (await ApiFactory.Json(response)).GetProperty("data");

    /// <summary>
    /// Posts a mail and returns only its new id. A failed create would throw when "id" is missing,
    /// not return a default.
    /// </summary>
    internal static async Task<int> CreateAsync(HttpClient client, object mail) =>
        (await ResultData(await client.PostAsJsonAsync("/api/v1/mails", mail))).GetProperty("id").GetInt32();

    /// <summary>
    /// Reads the status of the capsule row linked to the mail, which the mail endpoints do not
    /// expose.
    /// </summary>
    private int CapsuleStatus(int mailId) => _app.CapsuleOf(mailId).Status;

    [Fact]
    public async Task Create_answers_201_with_a_pending_mail_and_its_capsule()
    {
        var (client, _, _) = await _app.UserAsync();
        var response = await client.PostAsJsonAsync("/api/v1/mails", Mail());
        var mail = await ResultData(response);

        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        // The Location header must point at the new mail's own route, so it is matched by suffix
        // and the host part is ignored.
        Assert.EndsWith($"/api/v1/mails/{mail.GetProperty("id").GetInt32()}", response.Headers.Location!.ToString());
        // A new mail and its capsule both start in status 1.
        Assert.Equal(1, mail.GetProperty("status").GetInt32());
        Assert.Equal(1, CapsuleStatus(mail.GetProperty("id").GetInt32()));
    }

    [Fact]
    public async Task Create_refuses_a_past_delivery_time_and_an_unknown_recipient()
    {
        var (client, _, _) = await _app.UserAsync();
        var past = await client.PostAsJsonAsync("/api/v1/mails", Mail(deliveryTime: "2020-01-01T00:00:00Z"));
        var nobody = await client.PostAsJsonAsync("/api/v1/mails", Mail(recipientType: 1, recipientEmail: "nobody@example.com"));

        // The past-time failure is checked only by its message text. The unknown-recipient failure
        // is also checked for 400 below.
        Assert.Equal("投递时间必须是未来时间", (await ApiFactory.Json(past)).GetProperty("message").GetString());
        Assert.Equal("收件人不存在", (await ApiFactory.Json(nobody)).GetProperty("message").GetString());
        Assert.Equal(HttpStatusCode.BadRequest, nobody.StatusCode);
    }

    [Fact]
    public async Task The_compat_and_raw_routes_create_the_same_mail()
    {
        var (client, _, _) = await _app.UserAsync();
        // This body uses the compatible shape: string enum names, sendTime instead of
        // deliveryTime, a triggerCondition object, an attachment array and capsuleStyle instead of
        // theme.
        var body = new { title = "Compat", content = "c", recipientType = "PUBLIC", sendTime = "2031-01-01T00:00:00Z", triggerType = "EVENT",
            triggerCondition = new { @event = "graduation" }, attachments = new[] { "http://a/1.png" }, isEncrypted = true, capsuleStyle = "neon" };

        var compat = await client.PostAsJsonAsync("/api/v1/mails/create", body);
        var raw = await client.PostAsJsonAsync("/api/v1/mails/create-raw", body);

        Assert.Equal(HttpStatusCode.Created, compat.StatusCode);
        Assert.Equal(HttpStatusCode.Created, raw.StatusCode);
        foreach (var mail in new[] { await ResultData(compat), await ResultData(raw) })
        {
            // "PUBLIC" and "EVENT" both map to the number 2.
            Assert.Equal(2, mail.GetProperty("recipientType").GetInt32());
            Assert.Equal(2, mail.GetProperty("triggerType").GetInt32());
            // The trigger object is stored as a compact JSON string, not returned as an object.
            Assert.Equal("{\"event\":\"graduation\"}", mail.GetProperty("triggerDetails").GetString());
            // The attachment URL array is likewise kept as a JSON array string.
            Assert.Equal("[\"http://a/1.png\"]", mail.GetProperty("attachments").GetString());
            Assert.True(mail.GetProperty("isEncrypted").GetBoolean());
            // capsuleStyle becomes the mail's theme.
            Assert.Equal("neon", mail.GetProperty("theme").GetString());
        }
    }

    [Fact]
    public async Task The_list_pages_and_filters_the_callers_sent_mails()
    {
        var (client, _, _) = await _app.UserAsync();
        // The second user also creates an "Alpha", so the list must not leak another caller's
        // mail.
        var (other, _, _) = await _app.UserAsync();
        await CreateAsync(client, Mail("Alpha"));
        await CreateAsync(client, Mail("Beta", recipientType: 2));
        var revoked = await CreateAsync(client, Mail("Gamma"));
        // Gamma is revoked. It keeps counting toward date and paging results but drops out of
        // status=1.
        await client.PostAsync($"/api/v1/mails/{revoked}/revoke", null);
        await CreateAsync(other, Mail("Alpha"));

        async Task<string[]> Titles(string query) =>
            (await ResultData(await client.GetAsync("/api/v1/mails?" + query))).GetProperty("items").EnumerateArray()
                .Select(m => m.GetProperty("title").GetString()!).ToArray();

        // Newest first: Beta was created after Alpha. Gamma is missing because revoking changed
        // its status.
        Assert.Equal(new[] { "Beta", "Alpha" }, await Titles("status=1"));
        Assert.Equal(new[] { "Beta" }, await Titles("recipientType=2"));
        // Only one Alpha comes back, because the other user's Alpha is excluded.
        Assert.Equal(new[] { "Alpha" }, await Titles("keyword=Alpha"));
        // Every mail was created just now, so an end date in 2020 matches nothing. The date
        // filters apply to creation time, not delivery time.
        Assert.Empty(await Titles("endDate=2020-01-01"));
        // A start one hour ago covers all three of the caller's mails, the revoked one included.
        Assert.Equal(3, (await Titles($"startDate={DateTime.UtcNow.AddHours(-1):yyyy-MM-ddTHH:mm:ss}")).Length);
        // Pages count from 1. With 3 mails and pageSize 2, page 1 holds 2 and page 2 holds the
        // remaining 1, while totalCount stays 3.
        var page = await ResultData(await client.GetAsync("/api/v1/mails?pageIndex=2&pageSize=2"));
        Assert.Equal(3, page.GetProperty("totalCount").GetInt32());
        Assert.Single(page.GetProperty("items").EnumerateArray());
    }

    [Fact]
    public async Task A_mail_is_shown_to_its_sender_only()
    {
        var (client, _, _) = await _app.UserAsync();
        var (other, _, _) = await _app.UserAsync();
        var id = await CreateAsync(client, Mail());

        Assert.Equal("Hello future", (await ResultData(await client.GetAsync($"/api/v1/mails/{id}"))).GetProperty("title").GetString());
        // Another user gets 404, not 403, so it cannot tell whether the mail exists.
        Assert.Equal(HttpStatusCode.NotFound, (await other.GetAsync($"/api/v1/mails/{id}")).StatusCode);
    }

    [Fact]
    public async Task Update_changes_the_fields_and_a_past_time_changes_nothing()
    {
        var (client, _, _) = await _app.UserAsync();
        var id = await CreateAsync(client, Mail());

        // A partial update: fields that are not sent, such as recipientType, keep their values.
        await client.PutAsJsonAsync($"/api/v1/mails/{id}", new { title = "New", content = "新内容", deliveryTime = "2032-02-02T00:00:00Z", theme = "red" });
        // The past delivery time makes the whole request fail, so the title "Bad" in the same body
        // is never stored either.
        var refused = await client.PutAsJsonAsync($"/api/v1/mails/{id}", new { title = "Bad", deliveryTime = "2020-02-02T00:00:00Z" });
        var mail = await ResultData(await client.GetAsync($"/api/v1/mails/{id}"));

        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
        Assert.Equal("New", mail.GetProperty("title").GetString());
        Assert.Equal("新内容", mail.GetProperty("content").GetString());
        // DateTime equality compares ticks and ignores Kind, so the parsed value matches this
        // unspecified-kind date.
        Assert.Equal(new DateTime(2032, 2, 2), mail.GetProperty("deliveryTime").GetDateTime());
        Assert.Equal("red", mail.GetProperty("theme").GetString());
    }

    [Fact]
    public async Task Delete_removes_the_mail_and_its_capsule()
    {
        var (client, _, _) = await _app.UserAsync();
        var id = await CreateAsync(client, Mail());

        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"/api/v1/mails/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/api/v1/mails/{id}")).StatusCode);
        // Deleting the mail also deletes its capsule row. This is checked directly in the
        // database.
        Assert.False(_app.Db(db => db.TimeCapsules.Any(c => c.SentMailId == id)));
    }

    [Fact]
    public async Task Revoke_sets_status_4_and_hides_the_capsule()
    {
        var (client, _, _) = await _app.UserAsync();
        var id = await CreateAsync(client, Mail());

        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync($"/api/v1/mails/{id}/revoke", null)).StatusCode);
        Assert.Equal(4, (await ResultData(await client.GetAsync($"/api/v1/mails/{id}"))).GetProperty("status").GetInt32());
        // Revoking sets the mail to status 4 and its capsule to status 3.
        Assert.Equal(3, CapsuleStatus(id));
    }

    /// <summary>
    /// Saves a draft through the capsule route with string enum names, a trigger object and one
    /// attachment URL, and returns the new mail id. The style "aurora" is what the send-to-future
    /// test expects to survive scheduling.
    /// </summary>
    internal static async Task<int> DraftAsync(HttpClient client, string title = "Draft") =>
        (await ResultData(await client.PostAsJsonAsync("/api/v1/mails/capsule", new
        {
            title, content = "希望", recipientType = "SELF", triggerType = "TIME", triggerCondition = new { at = "dawn" },
            attachments = new[] { "http://a/1.png" }, isEncrypted = false, capsuleStyle = "aurora"
        }))).GetProperty("id").GetInt32();

    [Fact]
    public async Task A_capsule_draft_is_saved_listed_shown_edited_and_revoked()
    {
        var (client, _, _) = await _app.UserAsync();
        var id = await DraftAsync(client);
        await DraftAsync(client, "Other");

        var list = await ResultData(await client.GetAsync("/api/v1/mails/capsule?keyword=Draft&pageSize=5"));
        // The capsule list reports status as a name such as "DRAFT", unlike the numeric status on
        // the mail routes.
        Assert.Equal("DRAFT", list.GetProperty("items")[0].GetProperty("status").GetString());
        // The keyword matches only the first draft's title, so "Other" is left out of totalCount.
        Assert.Equal(1, list.GetProperty("totalCount").GetInt32());

        var edited = await client.PutAsJsonAsync($"/api/v1/mails/capsule/{id}", new { title = "Draft 2", capsuleStyle = "sunset" });
        var shown = await ResultData(await client.GetAsync($"/api/v1/mails/capsule/{id}"));
        Assert.Equal(HttpStatusCode.OK, edited.StatusCode);
        Assert.Equal("Draft 2", shown.GetProperty("title").GetString());
        // On the capsule route, the stored trigger text is returned as a JSON object again.
        Assert.Equal("dawn", shown.GetProperty("triggerCondition").GetProperty("at").GetString());
        // Attachments are returned as objects carrying a url, not as plain strings.
        Assert.Equal("http://a/1.png", shown.GetProperty("attachments")[0].GetProperty("url").GetString());
        // The edited capsuleStyle is written to the capsule row's Style.
        Assert.Equal("sunset", _app.CapsuleOf(id).Style);

        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync($"/api/v1/mails/capsule/{id}/revoke", null)).StatusCode);
        Assert.Equal(3, CapsuleStatus(id));
        // After a capsule revoke, the draft can no longer be edited and further edits give 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PutAsJsonAsync($"/api/v1/mails/capsule/{id}", new { title = "x" })).StatusCode);
    }

    [Fact]
    public async Task Send_to_future_schedules_a_draft_through_its_existing_capsule()
    {
        var (client, _, _) = await _app.UserAsync();
        var id = await DraftAsync(client);
        // The capsule id is captured before sending, to prove later that the same row is reused.
        var capsuleId = _app.CapsuleOf(id).Id;

        var past = await client.PostAsJsonAsync("/api/v1/mails/send-to-future", new { mailId = id, deliveryTime = "2020-03-03T00:00:00Z" });
        var sent = await client.PostAsJsonAsync("/api/v1/mails/send-to-future", new { mailId = id, deliveryTime = "2033-03-03T00:00:00Z" });
        // A second send of a mail already scheduled is refused, even with a valid future time.
        var again = await client.PostAsJsonAsync("/api/v1/mails/send-to-future", new { mailId = id, deliveryTime = "2034-03-03T00:00:00Z" });

        Assert.Equal(HttpStatusCode.BadRequest, past.StatusCode);
        Assert.Equal(HttpStatusCode.OK, sent.StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, again.StatusCode);
        var mail = await ResultData(await client.GetAsync($"/api/v1/mails/{id}"));
        Assert.Equal(1, mail.GetProperty("status").GetInt32());
        // The first accepted time, 2033, is kept. The rejected 2034 request changed nothing.
        Assert.Equal(new DateTime(2033, 3, 3), mail.GetProperty("deliveryTime").GetDateTime());
        var capsule = _app.CapsuleOf(id);
        // Same capsule id, now in status 1, with its draft style unchanged, so no new capsule was
        // created.
        Assert.Equal((capsuleId, 1, "aurora"), (capsule.Id, capsule.Status, capsule.Style));
    }

    [Fact]
    public async Task A_claimed_public_mail_is_received_shown_and_marked_read()
    {
        var (sender, _, _) = await _app.UserAsync();
        var (client, _, _) = await _app.UserAsync();
        var mailId = await CreateAsync(sender, Mail("Public", recipientType: 2));
        var capsuleId = _app.CapsuleOf(mailId).Id;
        // Claiming the public capsule is what puts the mail into this user's received list.
        await client.PostAsync($"/api/v1/TimeCapsules/public/{capsuleId}/claim", null);

        var unread = await ResultData(await client.GetAsync("/api/v1/mails/received?status=0"));
        // The received record has its own id, separate from the mail id, so it is read from the
        // list.
        var id = unread.GetProperty("items")[0].GetProperty("id").GetInt32();
        Assert.Equal("Public", (await ResultData(await client.GetAsync($"/api/v1/mails/received/{id}"))).GetProperty("title").GetString());
        // The sender cannot open the recipient's received record.
        Assert.Equal(HttpStatusCode.NotFound, (await sender.GetAsync($"/api/v1/mails/received/{id}")).StatusCode);

        await client.PostAsync($"/api/v1/mails/received/{id}/mark-read", null);
        var read = (await ResultData(await client.GetAsync("/api/v1/mails/received?status=1"))).GetProperty("items")[0];
        Assert.True(read.GetProperty("isRead").GetBoolean());
        // Marking as read sets a readAt time as well as isRead.
        Assert.NotEqual(JsonValueKind.Null, read.GetProperty("readAt").ValueKind);
        // Once read, the mail leaves the status=0 list.
        Assert.Empty((await ResultData(await client.GetAsync("/api/v1/mails/received?status=0"))).GetProperty("items").EnumerateArray());
    }
}
