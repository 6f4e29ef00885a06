/*
 * Integration tests for time capsules over the in-memory host, using the mail helpers imported
 * from MailTests to create mails. The tests rely on every new mail getting exactly one capsule,
 * which CapsuleOf finds by mail id with Single. States that no endpoint sets here, such as a past
 * delivery time, an opened status or an earlier send time, are written through Db before the calls
 * under test. Replies are read with ResultData as the data of the response.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using static FutureMailAPI.Tests.MailTests;

namespace FutureMailAPI.Tests;

public class CapsuleTests : IClassFixture<ApiFactory>
{
    private readonly ApiFactory _app;

    public CapsuleTests(ApiFactory app) => _app = app;

    /// <summary>A mail of the caller's with its capsule; returns the capsule id.</summary>
    private async Task<int> CapsuleAsync(HttpClient client, int recipientType = 0, string title = "Hello future") =>
        _app.CapsuleOf(await CreateAsync(client, Mail(title, recipientType))).Id;

    [Fact]
    public async Task Create_makes_one_capsule_for_the_callers_own_mail()
    {
        var (client, _, _) = await _app.UserAsync();
        var (other, _, _) = await _app.UserAsync();
        var mailId = await CreateAsync(client, Mail());
        // The capsule that came with the mail is deleted first, so the create below is the mail's
        // only capsule.
        await client.DeleteAsync($"/api/v1/TimeCapsules/{_app.CapsuleOf(mailId).Id}");

        // Position, size, colour, opacity, rotation and type are all sent. The reply must echo
        // size 2, the colour and type 1, and Location must point at the new capsule's id.
        var created = await client.PostAsJsonAsync("/api/v1/TimeCapsules", new { sentMailId = mailId, positionX = 1, size = 2, color = "#FF0000", opacity = 0.5, rotation = 90, type = 1 });
        var capsule = await ResultData(created);
        Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        Assert.EndsWith($"/api/v1/TimeCapsules/{capsule.GetProperty("id").GetInt32()}", created.Headers.Location!.ToString());
        Assert.Equal((2.0, "#FF0000", 1), (capsule.GetProperty("size").GetDouble(), capsule.GetProperty("color").GetString(), capsule.GetProperty("type").GetInt32()));

        // A second capsule for the same mail, and a capsule for another user's mail, are each
        // refused with their own message.
        Assert.Equal("该邮件已创建时间胶囊", (await ApiFactory.Json(await client.PostAsJsonAsync("/api/v1/TimeCapsules", new { sentMailId = mailId }))).GetProperty("message").GetString());
        Assert.Equal("邮件不存在或无权限", (await ApiFactory.Json(await other.PostAsJsonAsync("/api/v1/TimeCapsules", new { sentMailId = mailId }))).GetProperty("message").GetString());
        // A size of 9 and an opacity of 0 must each be answered with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/api/v1/TimeCapsules", new { sentMailId = mailId, size = 9 })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/api/v1/TimeCapsules", new { sentMailId = mailId, opacity = 0 })).StatusCode);
    }

    [Fact]
    public async Task A_capsule_is_shown_to_its_owner_with_delivery_figures()
    {
        var (client, _, _) = await _app.UserAsync();
        var (other, _, _) = await _app.UserAsync();
        // Created 95 days ahead, the delivery is a little under 95 days away when read, so the
        // expected whole-day count is 94 and the distance is 94 ÷ 30 ≈ 3.133333.
        var id = _app.CapsuleOf(await CreateAsync(client, Mail(deliveryTime: DateTime.UtcNow.AddDays(95).ToString("O")))).Id;

        var capsule = await ResultData(await client.GetAsync($"/api/v1/TimeCapsules/{id}"));
        Assert.Equal("Hello future", capsule.GetProperty("mailTitle").GetString());
        Assert.Equal(94, capsule.GetProperty("daysUntilDelivery").GetInt32());
        Assert.Equal(94 / 30.0, capsule.GetProperty("distanceFromNow").GetDouble(), 6);
        // Another user gets 404 rather than 403.
        Assert.Equal(HttpStatusCode.NotFound, (await other.GetAsync($"/api/v1/TimeCapsules/{id}")).StatusCode);
    }

    [Fact]
    public async Task The_list_pages_and_filters_by_status_type_and_expiry()
    {
        var (client, _, _) = await _app.UserAsync();
        var expired = await CapsuleAsync(client, title: "Old");
        var special = await CapsuleAsync(client, title: "Special");
        var hidden = await CapsuleAsync(client, title: "Hidden");
        // One capsule's mail is moved past delivery, one gets type 1 and one status 3; the rest
        // keep their defaults.
        _app.Db(db =>
        {
            db.TimeCapsules.Include(c => c.SentMail).Single(c => c.Id == expired).SentMail.DeliveryTime = DateTime.UtcNow.AddDays(-1);
            db.TimeCapsules.Single(c => c.Id == special).Type = 1;
            db.TimeCapsules.Single(c => c.Id == hidden).Status = 3;
            return db.SaveChanges();
        });

        // Local helper returning the ids in the items of the list for a query string.
        async Task<int[]> Ids(string query) =>
            (await ResultData(await client.GetAsync("/api/v1/TimeCapsules?" + query))).GetProperty("items").EnumerateArray()
                .Select(c => c.GetProperty("id").GetInt32()).ToArray();

        Assert.Equal(new[] { special }, await Ids("type=1"));
        Assert.Equal(new[] { hidden }, await Ids("status=3"));
        // includeExpired decides whether the capsule whose mail is past delivery is listed.
        Assert.DoesNotContain(expired, await Ids("includeExpired=false"));
        Assert.Contains(expired, await Ids("includeExpired=true"));
        // Unfiltered, all three count, so page 2 with a page size of 2 holds only the third.
        var page = await ResultData(await client.GetAsync("/api/v1/TimeCapsules?pageIndex=2&pageSize=2"));
        Assert.Equal((3, 1), (page.GetProperty("totalCount").GetInt32(), page.GetProperty("items").GetArrayLength()));
    }

    [Fact]
    public async Task Update_changes_only_the_fields_sent_and_delete_removes_and_an_opened_capsule_is_refused_both()
    {
        var (client, _, _) = await _app.UserAsync();
        var id = await CapsuleAsync(client);
        var opened = await CapsuleAsync(client);
        // Status 3 marks this capsule opened; both update and delete of it must then give 400.
        _app.Db(db => { db.TimeCapsules.Single(c => c.Id == opened).Status = 3; return db.SaveChanges(); });

        // Only positionX and color are sent, so positionY stays 0 and size keeps the model default
        // of 1.0.
        var updated = await ResultData(await client.PutAsJsonAsync($"/api/v1/TimeCapsules/{id}", new { positionX = 7, color = "#123456" }));
        Assert.Equal((7.0, 0.0, "#123456", 1.0), (updated.GetProperty("positionX").GetDouble(), updated.GetProperty("positionY").GetDouble(),
            updated.GetProperty("color").GetString(), updated.GetProperty("size").GetDouble()));
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PutAsJsonAsync($"/api/v1/TimeCapsules/{opened}", new { positionX = 7 })).StatusCode);

        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"/api/v1/TimeCapsules/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/api/v1/TimeCapsules/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await client.DeleteAsync($"/api/v1/TimeCapsules/{opened}")).StatusCode);
    }

    [Fact]
    public async Task Public_capsules_are_listed_without_token_and_claimed_once()
    {
        var (sender, _, _) = await _app.UserAsync();
        var (client, id, _) = await _app.UserAsync();
        var open = await CapsuleAsync(sender, recipientType: 2, title: "For everyone");
        var own = await CapsuleAsync(sender, title: "Private");

        // An anonymous client is used: the public list needs no token and must hold the capsule of
        // the recipient-type-2 mail but not the private one.
        var listed = (await ResultData(await _app.CreateClient().GetAsync("/api/v1/TimeCapsules/public"))).GetProperty("items").EnumerateArray().Select(c => c.GetProperty("id").GetInt32());
        Assert.Contains(open, listed);
        Assert.DoesNotContain(own, listed);

        // Claiming must store a ReceivedMail for the claimant, checked in the database. A second
        // claim is refused with a message, and claiming a capsule that is not public gives 400.
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync($"/api/v1/TimeCapsules/public/{open}/claim", null)).StatusCode);
        Assert.True(_app.Db(db => db.ReceivedMails.Any(r => r.RecipientId == id && r.SentMail.Title == "For everyone")));
        Assert.Equal("您已认领此时间胶囊", (await ApiFactory.Json(await client.PostAsync($"/api/v1/TimeCapsules/public/{open}/claim", null))).GetProperty("message").GetString());
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsync($"/api/v1/TimeCapsules/public/{own}/claim", null)).StatusCode);
    }

    [Fact]
    public async Task The_view_gives_progress_position_style_glow_and_the_default_scene()
    {
        var (client, _, _) = await _app.UserAsync();
        var id = await CapsuleAsync(client);
        // With SentAt 10 days back and DeliveryTime 30 days ahead, the expected progress is 10 ÷
        // (10 + 30) = 0.25.
        _app.Db(db =>
        {
            var capsule = db.TimeCapsules.Include(c => c.SentMail).Single(c => c.Id == id);
            (capsule.PositionX, capsule.Color) = (2, "#ABCDEF");
            capsule.SentMail.SentAt = DateTime.UtcNow.AddDays(-10);
            capsule.SentMail.DeliveryTime = DateTime.UtcNow.AddDays(30);
            return db.SaveChanges();
        });

        var view = await ResultData(await client.GetAsync("/api/v1/TimeCapsules/view"));
        var capsuleView = view.GetProperty("capsules")[0];
        // The user has set no scene or background, so the defaults are expected. The style must be
        // the stored colour and the glow 0.8.
        Assert.Equal(("SPACE", "default"), (view.GetProperty("scene").GetString(), view.GetProperty("background").GetString()));
        Assert.Equal(0.25, capsuleView.GetProperty("progress").GetDouble(), 3);
        Assert.Equal(2, capsuleView.GetProperty("position").GetProperty("x").GetDouble());
        Assert.Equal(("#ABCDEF", 0.8), (capsuleView.GetProperty("style").GetString(), capsuleView.GetProperty("glowIntensity").GetDouble()));
    }

    [Fact]
    public async Task Style_sets_the_colour_and_turns_glow_into_opacity_on_both_routes()
    {
        var (client, _, _) = await _app.UserAsync();
        var (other, _, _) = await _app.UserAsync();
        var id = await CapsuleAsync(client);

        // The expected opacities fit 1 − glow ÷ 2: a glow of 0.8 gives 0.6 and 0.2 gives 0.9.
        var styled = await ResultData(await client.PutAsJsonAsync($"/api/v1/TimeCapsules/{id}/style", new { style = "#00FF00", glowIntensity = 0.8 }));
        Assert.Equal(("#00FF00", 0.6), (styled.GetProperty("color").GetString(), styled.GetProperty("opacity").GetDouble()));

        // The Capsules route must behave the same as the TimeCapsules one.
        var restyled = await ResultData(await client.PutAsJsonAsync($"/api/v1/Capsules/{id}/style", new { style = "#0000FF", glowIntensity = 0.2 }));
        Assert.Equal(("#0000FF", 0.9), (restyled.GetProperty("color").GetString(), restyled.GetProperty("opacity").GetDouble()));

        // A style change by someone other than the owner fails with 400 and the general failure
        // message.
        var refused = await other.PutAsJsonAsync($"/api/v1/Capsules/{id}/style", new { style = "#000000" });
        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
        Assert.Equal("更新时间胶囊样式失败", (await ApiFactory.Json(refused)).GetProperty("message").GetString());
    }

    [Fact]
    public async Task The_capsules_route_answers_the_callers_capsules()
    {
        var (client, _, _) = await _app.UserAsync();
        var (other, _, _) = await _app.UserAsync();
        var id = await CapsuleAsync(client);
        // The other user's capsule must not appear in the caller's list.
        await CapsuleAsync(other);

        var items = (await ResultData(await client.GetAsync("/api/v1/Capsules"))).GetProperty("items");
        Assert.Equal(new[] { id }, items.EnumerateArray().Select(c => c.GetProperty("id").GetInt32()));
    }
}
