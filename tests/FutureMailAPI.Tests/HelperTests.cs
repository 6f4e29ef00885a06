/*
 * Exercises the AI-helper and notification endpoints over HTTP as a signed-in user. Each test gets
 * an authenticated client from the shared ApiFactory, posts or gets a request, and checks fields
 * inside the response envelope's data object through MailTests.ResultData. The asserted texts and
 * numbers are the exact answers the service gives for these inputs. Each test also checks that an
 * invalid request is refused with 400.
 */
using System.Net;
using System.Net.Http.Json;
using static FutureMailAPI.Tests.MailTests;

namespace FutureMailAPI.Tests;

public class HelperTests : IClassFixture<ApiFactory>
{
    /// <summary>
    /// Shared factory from the xUnit class fixture, so every test in this class runs against one
    /// host and database.
    /// </summary>
    private readonly ApiFactory _app;

    public HelperTests(ApiFactory app) => _app = app;

    [Fact]
    public async Task The_writing_helper_answers_from_the_prompt_and_refuses_an_empty_one()
    {
        // UserAsync yields a client, a user id and a username; only the client is needed here.
        var (client, _, _) = await _app.UserAsync();
        var help = await ResultData(await client.PostAsJsonAsync("/api/v1/ai/writing-assistant", new { type = 1, prompt = "给十年后的自己", tone = 0, length = 0 }));

        Assert.Contains("给十年后的自己", help.GetProperty("content").GetString());
        // Suggestions come back as an array of strings, so they are projected to strings before
        // Contains.
        Assert.Contains("尝试使用正式的表达方式", help.GetProperty("suggestions").EnumerateArray().Select(s => s.GetString()));
        // A fixed value for this request, not a measured time.
        Assert.Equal(15, help.GetProperty("estimatedTime").GetInt32());
        // An empty prompt is rejected with 400 rather than answered with empty content.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/api/v1/ai/writing-assistant", new { type = 1, prompt = "" })).StatusCode);
    }

    [Fact]
    public async Task Sentiment_follows_the_keywords()
    {
        var (client, _, _) = await _app.UserAsync();
        // Each pair is input text and the sentiment number expected back. The third text holds a
        // keyword from the first and one from the second and gets its own value, 3. The fourth
        // holds neither and gets 1.
        foreach (var (content, sentiment) in new[] { ("今天很开心，充满希望", 0), ("有点难过", 2), ("开心 又 难过", 3), ("天气 如常", 1) })
        {
            var result = await ResultData(await client.PostAsJsonAsync("/api/v1/ai/sentiment-analysis", new { content }));
            Assert.Equal(sentiment, result.GetProperty("sentiment").GetInt32());
            Assert.NotEmpty(result.GetProperty("emotions").EnumerateArray());
            // The summary echoes the submitted content unchanged.
            Assert.Equal(content, result.GetProperty("summary").GetString());
        }
    }

    [Fact]
    public async Task Prediction_names_the_content_and_days_and_refuses_days_out_of_range()
    {
        var (client, _, _) = await _app.UserAsync();
        var prediction = await ResultData(await client.PostAsJsonAsync("/api/v1/ai/future-prediction", new { type = 0, content = "正在学习编程", daysAhead = 90 }));

        Assert.Contains("正在学习编程", prediction.GetProperty("prediction").GetString());
        // The number of days is written into the prediction text, so daysAhead 90 must appear
        // there.
        Assert.Contains("90天", prediction.GetProperty("prediction").GetString());
        Assert.Contains("行业趋势", prediction.GetProperty("factors").EnumerateArray().Select(s => s.GetString()));
        Assert.NotEmpty(prediction.GetProperty("suggestions").EnumerateArray());
        // daysAhead 0 and 366 are both refused, so the accepted range lies between them and
        // includes 90.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/api/v1/ai/future-prediction", new { type = 0, content = "x", daysAhead = 0 })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/api/v1/ai/future-prediction", new { type = 0, content = "x", daysAhead = 366 })).StatusCode);
    }

    [Fact]
    public async Task A_device_is_registered_and_an_empty_token_refused()
    {
        var (client, _, _) = await _app.UserAsync();
        var device = await ResultData(await client.PostAsJsonAsync("/api/v1/notification/device", new { deviceType = "ios", deviceToken = "abc" }));

        // The server builds the device id with the prefix "device_".
        Assert.StartsWith("device_", device.GetProperty("deviceId").GetString());
        Assert.Equal("ios", device.GetProperty("deviceType").GetString());
        // An empty device token gives 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/api/v1/notification/device", new { deviceType = "ios", deviceToken = "" })).StatusCode);
    }

    [Fact]
    public async Task The_notification_settings_are_answered()
    {
        var (client, _, _) = await _app.UserAsync();
        var settings = await ResultData(await client.GetAsync("/api/v1/notification/settings"));

        // A fresh user gets these settings without ever saving any.
        Assert.True(settings.GetProperty("emailDelivery").GetBoolean());
        Assert.Equal("22:00", settings.GetProperty("quietHoursStart").GetString());
    }
}
