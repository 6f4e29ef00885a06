/*
 * Checks the personal-space endpoints: the timeline, statistics, subscription and profile. Each is
 * computed from mail the tests create through MailTests.CreateAsync. Received mail comes either
 * from a direct send addressed by the recipient's username at example.com or from claiming a
 * public capsule. ClaimAsync does the claiming after looking up the capsule id in the database.
 * Every expected day and month is taken from the current UTC date, because all mail is created
 * during the test.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using static FutureMailAPI.Tests.MailTests;

namespace FutureMailAPI.Tests;

public class PersonalSpaceTests : IClassFixture<ApiFactory>
{
    private readonly ApiFactory _app;

    public PersonalSpaceTests(ApiFactory app) => _app = app;

    /// <summary>
    /// Finds the capsule id for a mail through the factory's database, then claims it as the given
    /// client. The claim response is not checked.
    /// </summary>
    private async Task ClaimAsync(HttpClient client, int mailId)
    {
        await client.PostAsync($"/api/v1/TimeCapsules/public/{_app.CapsuleOf(mailId).Id}/claim", null);
    }

    [Fact]
    public async Task The_timeline_groups_sent_and_received_mail_by_day_with_the_other_user_and_mood()
    {
        var (sender, senderId, senderName) = await _app.UserAsync();
        var (client, _, name) = await _app.UserAsync();
        // The recipient is addressed as the second user's username at example.com.
        await CreateAsync(sender, Mail("To you", recipientType: 1, recipientEmail: $"{name}@example.com"));
        await ClaimAsync(client, await CreateAsync(sender, Mail("For all", recipientType: 2)));

        var sent = (await ResultData(await sender.GetAsync("/api/v1/PersonalSpace/timeline?type=SENT"))).GetProperty("timeline");
        var day = sent[0];
        // Timeline days are keyed by the UTC creation date in yyyy-MM-dd form, not by delivery
        // date.
        Assert.Equal(DateTime.UtcNow.ToString("yyyy-MM-dd"), day.GetProperty("date").GetString());
        Assert.Equal(name, day.GetProperty("events")[0].GetProperty("withUser").GetProperty("username").GetString());
        // The emotion label comes from the default content text that Mail() supplies.
        Assert.Equal("积极", day.GetProperty("events")[0].GetProperty("emotion").GetString());
        // Both sends fall on the same day, so they share one group of two events.
        Assert.Equal(2, day.GetProperty("events").GetArrayLength());

        // With no type given, the recipient's timeline still lists the claimed mail.
        var received = (await ResultData(await client.GetAsync("/api/v1/PersonalSpace/timeline"))).GetProperty("timeline")[0].GetProperty("events");
        // A received event has type 1 and names the sender as withUser.
        Assert.Equal((1, senderId), (received[0].GetProperty("type").GetInt32(), received[0].GetProperty("withUser").GetProperty("userId").GetInt32()));
        Assert.Empty((await ResultData(await sender.GetAsync("/api/v1/PersonalSpace/timeline?endDate=2020-01-01"))).GetProperty("timeline").EnumerateArray());
        // An unrecognised type name gives 400 instead of falling back to a default.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("/api/v1/PersonalSpace/timeline?type=FOO")).StatusCode);
    }

    [Fact]
    public async Task Statistics_count_and_summarise_the_callers_mail()
    {
        var (client, _, _) = await _app.UserAsync();
        var (friend, _, friendName) = await _app.UserAsync();
        var (stranger, _, _) = await _app.UserAsync();
        // Two deliveries in 2030 and one in 2032 feed the year and duration figures below.
        foreach (var year in new[] { 2030, 2030, 2032 })
        {
            // recipientType 1 addresses the friend by email. Theme and encryption are left out, so
            // their defaults are used.
            await CreateAsync(client, new { title = "t", content = "remember, tomorrow", recipientType = 1, recipientEmail = $"{friendName}@example.com", deliveryTime = $"{year}-01-01T00:00:00Z", triggerType = 0 });
        }
        // A stranger's public mail, once claimed, is the caller's single received mail.
        await ClaimAsync(client, await CreateAsync(stranger, Mail("Shared", recipientType: 2)));

        var stats = await ResultData(await client.GetAsync("/api/v1/PersonalSpace/statistics"));
        Assert.Equal((3, 1), (stats.GetProperty("totalSent").GetInt32(), stats.GetProperty("totalReceived").GetInt32()));
        // The duration is the span from the earliest to the latest delivery, in days. 2030-01-01
        // to 2032-01-01 crosses two non-leap years, so it is 730.
        Assert.Equal((new DateTime(2032, 1, 1) - new DateTime(2030, 1, 1)).Days, stats.GetProperty("timeTravelDuration").GetInt32());
        // 2030 occurs twice against once for 2032.
        Assert.Equal(2030, stats.GetProperty("mostCommonYear").GetInt32());
        Assert.Equal(friendName, stats.GetProperty("mostFrequentRecipient").GetString());
        var cloud = stats.GetProperty("keywordCloud")[0];
        // Each word of "remember, tomorrow" occurs once in each of the three sent mails, so both
        // count 3.
        Assert.Equal(3, cloud.GetProperty("count").GetInt32());
        // The two words tie, so either may come first.
        Assert.Contains(cloud.GetProperty("word").GetString(), new[] { "remember", "tomorrow" });
        var month = stats.GetProperty("monthlyStats")[0];
        // Monthly stats group by the UTC month of creation: 3 sent and 1 received this month.
        Assert.Equal((DateTime.UtcNow.ToString("yyyy-MM"), 3, 1), (month.GetProperty("month").GetString(), month.GetProperty("sent").GetInt32(), month.GetProperty("received").GetInt32()));
    }

    [Fact]
    public async Task The_free_plan_leaves_ten_mails_less_those_sent_this_month()
    {
        var (client, _, _) = await _app.UserAsync();
        await CreateAsync(client, Mail());
        await CreateAsync(client, Mail());

        var subscription = await ResultData(await client.GetAsync("/api/v1/PersonalSpace/subscription"));
        // Plan 0 allows 10 mails a month, so two sends leave 8.
        Assert.Equal((0, 8), (subscription.GetProperty("plan").GetInt32(), subscription.GetProperty("remainingMails").GetInt32()));
    }

    [Fact]
    public async Task The_profile_gives_the_caller_with_subscription()
    {
        var (client, id, name) = await _app.UserAsync();
        var profile = await ResultData(await client.GetAsync("/api/v1/PersonalSpace/profile"));

        Assert.Equal((id, name), (profile.GetProperty("id").GetInt32(), profile.GetProperty("username").GetString()));
        // A new user has sent nothing, so the full allowance of 10 remains.
        Assert.Equal(10, profile.GetProperty("subscription").GetProperty("remainingMails").GetInt32());
    }
}
